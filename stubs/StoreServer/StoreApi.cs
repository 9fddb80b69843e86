namespace StoreServer;

public static class StoreApi
{
    public static void Map(WebApplication app) { }
}
