namespace PelvaZo.Core.Enums
{
    /// <summary>
    /// The applied theme. App.OnThemeChanged puts the member name into the theme assembly and image
    /// paths, so each member needs a Draberia.UI.Theme.{name} assembly and Resources/Images/{name}.
    /// </summary>
    public enum Theme
    {
        Light,
        Dark
    }
}
