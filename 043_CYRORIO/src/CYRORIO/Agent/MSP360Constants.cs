namespace CYRORIO.Agent
{
    public static class MSP360Constants
    {
        public static class Product
        {
            public const string PRODUCT_NAME = "cyrorio";
            public const string SETTINGS_KEY = "common";
        }
    }
}
