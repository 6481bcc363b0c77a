/// <summary>
/// Two enums for locations, with Pending and Default as their zero values.
/// </summary>
public enum LocationState
{
    Pending,
    BuildClaimed,
    Building,
    Done,
    WaitForInteracting,
    InteracClaimed,
    Interacting
}

public enum LocationType
{
    Default,
    Tree,
    FishingRod,
    Table
}
