/*
 * Contract for scanner navigation: reporting the panel opening and closing, reading and closing
 * the threats page, and moving between scanner pages with optional Prism parameters.
 */
using PelvaZo.Enums;

using Prism.Regions;

namespace PelvaZo.Navigation;

public interface IScannerNavigator
{
    bool ShowThreatsPage { get; }
    void ScannerPanelOpened();
    void ScannerPanelClosed();
    void CloseThreatsPage();
    void NavigateScannerPage(ScannerEnums.ScannerPage scannerPage, NavigationParameters navigationParameters = null);
    void HandleScannerNavigation();
}
