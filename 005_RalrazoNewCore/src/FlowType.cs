/*
 * Names three flows; the remaining members are aliases that share Register's or Settings's value.
 */
namespace Ralrazo.NewCore
{
    public enum FlowType
    {
        Register,
        Settings,
        FromHome,
        Registration = Register,
        RegisterFlow = Register,
        SettingsFlow = Settings,
        SettingsConnectToRalrazo = Settings,
    }
}
