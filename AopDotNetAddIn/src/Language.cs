namespace AopDotNet
{
    /// <summary>The languages whose projects the add-in weaves.</summary>
    public enum Language
    {
        CSharp,
        VB,
        VJSr
    }
}
