namespace BrineTix
{
    /// <summary>
    /// One entry of EnumDisplayNameConverter, written in XAML: the enum value and the name shown for it.
    /// </summary>
    class EnumDisplayNameItem
    {
        public object Value { get; set; }
        public string DisplayName { get; set; }
    }
}
