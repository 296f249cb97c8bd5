namespace FenraNex
{
    /// <summary>
    /// What an export covers: the whole scene of the active view (the only scope that takes linked
    /// models), or the selected elements.
    /// </summary>
    public enum ElementsExportScope
    {
        EntireScene,
        SelectedElements
    }
}
