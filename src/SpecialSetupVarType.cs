/*
 * Names four values: Normal, ReadOnly, Protected and Adress.
 */
namespace WPF_fjernkontrol
{
    public enum SpecialSetupVarType
    {
        Normal,
        ReadOnly,
        Protected,
        Adress
    }
}
