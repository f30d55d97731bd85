// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
namespace Toolbox.Core.Model
{
    /// <summary>
    /// Ordered from the least to the most stable.
    /// </summary>
    public enum StabilityTypes
    {
        alpha,
        beta,
        stable
    }
}
