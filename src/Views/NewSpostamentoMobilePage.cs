namespace DraveRen.Views
{
    /// <summary>
    /// NewSpostamentoPage as Android opens it: the same form, laid out for the platform by its XAML.
    /// </summary>
    public class NewSpostamentoMobilePage : NewSpostamentoPage
    {
    }
}
