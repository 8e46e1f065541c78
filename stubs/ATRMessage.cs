// Stand-in for the host program's shared message resources (CommonResources): each text is read
// from its own name.
namespace CommonResources
{
    public static class ATRMessage
    {
        public const string Invalid_CribBin_Format_0 = "Invalid CribBin format: {0}";
        public const string Bin_0_has_an_invalid_format_The_expected_CribBin_format_for_this_machine_is_CRIBDOORNUMBERXX =
            "Bin {0} has an invalid format. The expected CribBin format for this machine is CRIB-DOORNUMBER(XX)";
        public const string Open_drawer_0_on_Crib_1_Do_not_press_OK_until_you_have_opened_the_drawer =
            "Open drawer {0} on Crib {1}. Do not press OK until you have opened the drawer.";
        public const string Open_Drawer = "Open Drawer";
    }
}
