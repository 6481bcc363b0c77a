/// <summary>
/// Global static access to Main and the shared building and item managers.
/// </summary>
internal class GameManager
{
    public static Main Main;
    public static BuildingManager BuildingManager = new BuildingManager();
    public static ItemManager ItemManager = new ItemManager();
}
