/*
 * Bindable tree node holding an entry's ID, location, exclusion type and controller type, with
 * nested entries kept in Children.
 */
using PelvaZo.Core.Enums;
using Prism.Mvvm;

namespace PelvaZo.Models;
public class AllowListItem : BindableBase
{
    private string _id;
    private string _location;
    private CommonExclusionType _type;
    private ProtectionControllerType _controllerType;
    /// <summary>
    /// Starts as an empty list, so Children is not null unless it is set to null. Adding or
    /// removing items raises no notification; only replacing the whole list does.
    /// </summary>
    private List<AllowListItem> _children = new List<AllowListItem>();

    public AllowListItem()
    {
    }

    public string ID
    {
        get => _id;
        set => SetProperty(ref _id, value);

    }

    public string Location
    {
        get => _location;
        set => SetProperty(ref _location, value);
    }

    public CommonExclusionType Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    public ProtectionControllerType ControllerType
    {
        get => _controllerType;
        set => SetProperty(ref _controllerType, value);
    }

    public List<AllowListItem> Children
    {
        get => _children;
        set => SetProperty(ref _children, value);
    }
}
