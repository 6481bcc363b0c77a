/// <summary>
/// Two operation modes, with None as the default zero value.
/// </summary>
public enum OperationMode
{
    None,
    Building
}
