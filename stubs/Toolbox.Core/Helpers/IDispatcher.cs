// Replacement of the maker's Toolbox.Core library, written from its callers in this project.
// Nothing in this project calls a member of either type.
namespace Toolbox.Core.Helpers
{
    public interface IDispatcher
    {
    }

    public class DispatcherWrapper : IDispatcher
    {
    }
}
