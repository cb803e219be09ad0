namespace Zalnevan.Core.Models
{
    /// <summary>
    /// Imported by the settings view, which finds its row names on SettingsItemType.
    /// </summary>
    public static class EvDictionary
    {
    }
}
