namespace Map.AddIn.WFS.Models
{
    public enum FillModeEnum
    { Filled, NotFilled, OutLined }

    public enum PatternModeEnum
    { None, Cell, Hatch, Crosshatch }

    /// <summary>
    /// The theme group types that are stored as a number in ThemeGroup.Type.
    /// </summary>
    public enum ThemeGroupTypeEnum
    {
        /// <summary>"Unique Values": a theme matches a feature by the attribute's value.</summary>
        by_attribute = 0
    }

    /// <summary>
    /// The theme group modes that are stored as a number in ThemeGroup.Mode.
    /// </summary>
    public enum ThemeGroupModeEnum
    {
        /// <summary>"Always": a feature that matches no theme is still drawn.</summary>
        group_is_true_if_all_conditions_are_true = 1
    }

    public enum AnnotationContractType
    {
        Text,
        Tag
    }
}
