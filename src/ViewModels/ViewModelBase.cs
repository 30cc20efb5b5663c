/*
 * Empty observable base class that adds nothing to ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZipSiphon.ViewModels
{
    public class ViewModelBase : ObservableObject
    {
    }
}
