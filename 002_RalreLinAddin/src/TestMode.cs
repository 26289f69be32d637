namespace RalreLin.Addin
{
    /// <summary>
    /// When enabled, OnConnection stops right after the registry update: no container is built
    /// and the add-in stays inert inside Word.
    /// </summary>
    static class TestMode
    {
        public static bool Enabled { get; set; }
    }
}
