namespace IxneVia.BL.Interfaces.Framework.Settings
{
    /// <summary>
    /// A setting of the host program; readers take Value when they need it, so they see its
    /// latest value.
    /// </summary>
    public class NotifiableSettingsProperty<T>
    {
        public T Value { get; set; }
    }
}
