/*
 * Shared empty base giving view models ReactiveUI change notification.
 */
using ReactiveUI;

namespace DormeTia.ViewModels;

public class ViewModelBase : ReactiveObject;
