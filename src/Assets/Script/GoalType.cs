/*
 * Three goal kinds, with None as the default zero value.
 */
namespace Assets.Script
{
    public enum GoalType
    {
        None,
        Build,
        Interact
    }
}
