namespace StoreServer;

public static class FileHost
{
    public static void Map(WebApplication app) { }
}
