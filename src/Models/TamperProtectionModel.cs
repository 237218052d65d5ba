/*
 * Tree node of tamper-protection areas with a tri-state check mark. Leaf nodes start checked when
 * every bit of their mask is set in protectedAreas. Parent nodes link each child back to
 * themselves and derive their state from the children: true or false when all children agree, null
 * when they differ. The public IsChecked setter asks SetIsChecked to update both children and
 * parent.
 */
using System;
using System.Collections.ObjectModel;
using PelvaZo.UICommon;
using Prism.Mvvm;

namespace PelvaZo.Models;

public partial class TamperProtectionModel : BindableBase
{
    public Action RootChanged;

    private bool? _isChecked = false;

    public TamperProtectionModel(uint mask, uint protectedAreas, ObservableCollection<TamperProtectionModel> children = null)
    {
        Name = TamperProtectionUtils.NameByMask(mask);
        Mask = mask;
        Children = children;
        if (children != null)
        {
            foreach (var child in children)
            {
                child.Parent = this;
            }

            // Children are built, with their own states, before the parent, so the parent can
            // derive its value from them here.
            VerifyCheckState();
        }
        else
        {
            // Example: mask 0b0110 with protectedAreas 0b0111 is checked; with 0b0100 it is not,
            // because a bit is missing.
            IsChecked = (protectedAreas & mask) == mask;
        }
    }

    public uint Mask { get; set; }

    public ObservableCollection<TamperProtectionModel> Children { get; set; }

    public TamperProtectionModel Parent { get; set; }

    public string Name { get; set; }

    public bool? IsChecked
    {
        get => _isChecked;
        set => SetIsChecked(value, updateChildren: true, updateParent: true);
    }

    private void VerifyCheckState()
    {
        // An empty child list leaves the state null, which is indeterminate.
        bool? state = null;
        for (var i = 0; i < Children.Count; i++)
        {
            var current = Children[i].IsChecked;
            if (i == 0)
            {
                state = current;
            }
            else if (state != current)
            {
                state = null;
                break;
            }
        }

        // updateChildren is false so deriving the parent's state does not push a value back down
        // onto the children.
        SetIsChecked(state, updateChildren: false, updateParent: true);
    }
}
