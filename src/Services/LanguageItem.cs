namespace GarsaNor.Services
{
    /// <summary>
    /// A code and its display name; both start empty, not null.
    /// </summary>
    public class LanguageItem
    {
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
