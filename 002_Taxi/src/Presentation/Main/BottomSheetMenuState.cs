/*
 * An internal choice between ride options and ride info for the bottom sheet menu.
 */
namespace Taxi.Presentation.Main
{
    enum BottomSheetMenuState
    {
        RideOptions,
        RideInfo
    }
}
