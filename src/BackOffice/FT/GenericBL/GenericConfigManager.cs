namespace FT.GenericBL
{
    public static class GenericConfigManager
    {
        /// <summary>Name of the WebAdmin database's connection string in Web.config.</summary>
        public const string WEBADMIN_CONN_STRING = "WebAdmin";
    }
}
