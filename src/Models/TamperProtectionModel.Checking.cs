namespace PelvaZo.Models;

public partial class TamperProtectionModel
{
    /// <summary>
    /// Sets this node's state; a definite state is pushed down to the children when asked, and the
    /// parent then derives its own state. The root tells RootChanged.
    /// </summary>
    private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
    {
        if (value == _isChecked)
        {
            return;
        }

        _isChecked = value;

        if (updateChildren && value.HasValue && Children != null)
        {
            foreach (var child in Children)
            {
                child.SetIsChecked(value, updateChildren: true, updateParent: false);
            }
        }

        if (updateParent && Parent != null)
        {
            Parent.VerifyCheckState();
        }

        RaisePropertyChanged(nameof(IsChecked));
        if (Parent == null)
        {
            RootChanged?.Invoke();
        }
    }
}
