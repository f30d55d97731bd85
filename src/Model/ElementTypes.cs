namespace GSCAMToolbox.Model
{
    /// <summary>
    /// The declared order matters: AddTransformItems compares types by it, and the connection map
    /// runs from use cases to actors to components.
    /// </summary>
    public enum ElementTypes
    {
        BusinessUseCase,
        HighLevelUseCase,
        UseCase,
        PrimaryUseCase,
        BusinessActor,
        LogicalActor,
        Component
    }
}
