/*
 * Wraps one anti-exploit option, identified by Name, as a bindable model whose OptionValue is a
 * bitmask of application families. Six bool properties each read or toggle one family's bits so
 * checkboxes can bind to them. The Enabled mask says which families the option applies to; it is
 * fetched from the IAEService once in the constructor and backs the read-only *Enabled properties.
 * Family setters change only OptionValue, so after OptionValue is replaced wholesale, callers need
 * RaisePropertiesChanged to refresh the bool bindings.
 */
using PelvaZo.Core.Enums;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Draberia.Protection.Interop;
using Prism.Mvvm;

namespace PelvaZo.Models;
public class AdvancedProtectionDataModel : BindableBase
{
    private readonly string _rootTelemetry;
    private readonly IAEService _aeService;
    private _AeOptionName _name;
    private int _optionValue;
    /// <summary>
    /// Mask of families valid for this option. LoadEnabledSettings fills it only once, so it does
    /// not follow later changes in the service.
    /// </summary>
    private int _enabled;

    public AdvancedProtectionDataModel(IAEService aeService, _AeOptionName name, string rootTelemetry)
    {
        _name = name;
        _aeService = aeService;
        _rootTelemetry = rootTelemetry;
        LoadEnabledSettings();
    }

    public _AeOptionName Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }
    public int OptionValue
    {
        get => _optionValue;
        set => SetProperty(ref _optionValue, value);
    }
    public int Enabled
    {
        get => _enabled;
        set => SetProperty(ref _enabled, value);
    }
    /// <summary>
    /// Each family property is true only when all bits of that family's mask are set in
    /// OptionValue. Setting it ORs those bits in or clears them through the OptionValue setter,
    /// which raises PropertyChanged for OptionValue but not for this property.
    /// </summary>
    public bool Browsers
    {
        get => ConvertToBool(AeOptionFamily.Browsers, OptionValue & (int)AeOptionFamily.Browsers);
        set => OptionValue = ConvertFromBool(_optionValue, AeOptionFamily.Browsers, value);
    }
    public bool Chromium
    {
        get => ConvertToBool(AeOptionFamily.Chromium, OptionValue & (int)AeOptionFamily.Chromium);
        set => OptionValue = ConvertFromBool(OptionValue, AeOptionFamily.Chromium, value);
    }
    public bool PDFReaders
    {
        get => ConvertToBool(AeOptionFamily.PDFReaders, OptionValue & (int)AeOptionFamily.PDFReaders);
        set => OptionValue = ConvertFromBool(OptionValue, AeOptionFamily.PDFReaders, value);
    }
    public bool MSOffice
    {
        get => ConvertToBool(AeOptionFamily.MSOffice, OptionValue & (int)AeOptionFamily.MSOffice);
        set => OptionValue = ConvertFromBool(OptionValue, AeOptionFamily.MSOffice, value);
    }
    public bool MediaPlayers
    {
        get => ConvertToBool(AeOptionFamily.MediaPlayers, OptionValue & (int)AeOptionFamily.MediaPlayers);
        set => OptionValue = ConvertFromBool(OptionValue, AeOptionFamily.MediaPlayers, value);
    }
    public bool Other
    {
        get => ConvertToBool(AeOptionFamily.Other, OptionValue & (int)AeOptionFamily.Other);
        set => OptionValue = ConvertFromBool(OptionValue, AeOptionFamily.Other, value);
    }

    /// <summary>
    /// Read-only views of Enabled using the same all-bits test. Assigning Enabled notifies only
    /// Enabled itself, so bindings on these properties are not refreshed by it.
    /// </summary>
    public bool BrowsersEnabled
    {
        get => ConvertToBool(AeOptionFamily.Browsers, Enabled);
    }
    public bool ChromiumEnabled
    {
        get => ConvertToBool(AeOptionFamily.Chromium, Enabled);
    }
    public bool PDFReadersEnabled
    {
        get => ConvertToBool(AeOptionFamily.PDFReaders, Enabled);
    }
    public bool MSOfficeEnabled
    {
        get => ConvertToBool(AeOptionFamily.MSOffice, Enabled);
    }
    public bool MediaPlayersEnabled
    {
        get => ConvertToBool(AeOptionFamily.MediaPlayers, Enabled);
    }
    public bool OtherEnabled
    {
        get => ConvertToBool(AeOptionFamily.Other, Enabled);
    }

    /// <summary>
    /// Built from the enum member name, so Name AeOptionDep gives checkboxAeOptionDep.
    /// </summary>
    public string AutomationId => $"checkbox{Name}";
    public string AutomationName => GetRealName();

    /// <summary>
    /// Needed after OptionValue is set directly, because SetProperty on OptionValue notifies only
    /// that property and the six family checkboxes would otherwise show stale values.
    /// </summary>
    public void RaisePropertiesChanged()
    {
        RaisePropertyChanged(nameof(Browsers));
        RaisePropertyChanged(nameof(Chromium));
        RaisePropertyChanged(nameof(PDFReaders));
        RaisePropertyChanged(nameof(MSOffice));
        RaisePropertyChanged(nameof(MediaPlayers));
        RaisePropertyChanged(nameof(Other));
    }
    public override string ToString()
    {
        return GetRealName();
    }
    /// <summary>
    /// Maps each listed option to its display text. Any other value yields an empty string, which
    /// then becomes both AutomationName and ToString.
    /// </summary>
    private string GetRealName()
    {
        return Name switch
        {
            _AeOptionName.AeOptionDep => "DEP enforcement",
            _AeOptionName.AeOptionHeapSpray => "Anti-Heap spraying detection",
            _AeOptionName.AeOptionDynamicHeapSpray => "Dynamic anti-heap spraying enforcement",
            _AeOptionName.AeOptionBottomUpASLR => "BottomUp ASLR enforcement",
            _AeOptionName.AeOptionDisableVBLib => "Disable loading of VBScript libraries",
            _AeOptionName.AeOptionFingerPrintDetect => "Anti-Exploit fingerprint attempt detection",
            _AeOptionName.AeOptionMaliciousCode => "Malicious return address detection",

            // Exploit Protection (CTA)
            _AeOptionName.AeOptionDepBypass => "DEP bypass protection",
            _AeOptionName.AeOptionMemProtect => "Memory patch hijack protection",
            _AeOptionName.AeOptionStackPivot => "Stack pivoting protection",
            _AeOptionName.AeOptionCallerCheck => "CALL ROP gadget detection (32 bit)",
            _AeOptionName.AeOptionSimExecFlow => "RET ROP gadget detection (32 bit)",
            _AeOptionName.AeOptionCallerCheckX64 => "CALL ROP gadget detection (64 bit)",
            _AeOptionName.AeOptionSimExecFlowX64 => "RET ROP gadget detection (64 bit)",
            _AeOptionName.AeOptionLoadLibrary => "Malicious LoadLibrary prevention",
            _AeOptionName.AeOptionIeVBScriptPayload => "Internet Explorer VBScripting protection",
            _AeOptionName.AeOptionMessageBox => "MessageBox payload protection",

            // RCE Protection (App Monitor)
            _AeOptionName.AeOptionOfficeWmiAbusePrevent => "Office WMI abuse prevent",
            _AeOptionName.AeOptionOfficeVbaAbusePrevent => "Office VBA7 abuse prevention",
            _AeOptionName.AeOptionOfficeVbeAbusePrevent => "Office VBE7 abuse prevention",
            _AeOptionName.AeOptionOfficeScriptingAbusePrevent => "Office scripting abuse prevention",
            _AeOptionName.AeOptionOfficeLoadingPointsAbusePrevent => "Office loading points abuse prevention",
            _AeOptionName.AeOptionOfficeBatchCommandAbusePrevent => "Office spawning batch command prevention",
            _AeOptionName.AeOptionOfficeExcelMacroAbusePrevent => "Excel macro 4.0 abuse prevention",
            _AeOptionName.AeOptionEmailClientScriptingAbusePrevent => "Email client scripting abuse prevention",

            // Unknown
            _ => "",
        };
    }

    private void LoadEnabledSettings()
    {
        // Assigns the field rather than Enabled, so no PropertyChanged is raised; in the
        // constructor nothing is bound yet.
        _enabled = _aeService.GetOptionValidFamilies(_name);
    }

    /// <summary>
    /// Requires every bit of the mask to be present in value, not just any one of them. With a mask
    /// of 6 and a value of 4, 4 &amp; 6 is 4, not 6, so the result is false. A zero mask always
    /// gives true.
    /// </summary>
    private bool ConvertToBool(AeOptionFamily familyMask, int value)
    {
        if ((int)familyMask == (value & (int)familyMask))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns optionValue with the mask bits set or cleared and other bits untouched; for example,
    /// optionValue 7, mask 2 and value false give 7 &amp; ~2 = 5. The compound assignment changes
    /// only the parameter copy, and the caller stores the returned value.
    /// </summary>
    private int ConvertFromBool(int optionValue, AeOptionFamily familyMask, bool value)
    {
        /* Update the checkbox without adding telemetry logging. We'll add logging when the setting is applied */

        if (value)
        {
            return optionValue |= (int)familyMask;
        }
        else
        {
            return optionValue &= ~(int)familyMask;
        }
    }
}
