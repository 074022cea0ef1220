/*
 * Resolves view models from the dependency injection container and exposes the current one as a
 * bindable CurrentView. NavigateTo tells the outgoing view model it is being left, then resolves
 * and notifies the incoming one, and only then publishes it.
 */
namespace LockConfigurator.ViewModels.Navigation;

using System;
using Microsoft.Extensions.DependencyInjection;
using LockConfigurator.Common;

public class NavigationService : Notifier, INavigationService
{
    private readonly IServiceProvider _serviceProvider;
    private object _currentView;

    public NavigationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public object CurrentView
    {
        get => _currentView;
        private set
        {
            _currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    public void NavigateTo<TViewModel>(object param = null) where TViewModel : class
    {
        if (CurrentView is INavigatable nr)
        {
            nr.OnNavigatedFrom(param);
        }
        // GetRequiredService throws if TViewModel is not registered; whether a fresh instance
        // comes back depends on the registration's lifetime.
        TViewModel view = _serviceProvider.GetRequiredService<TViewModel>();
        if (view is INavigatable n)
        {
            n.OnNavigatedTo(param);
        }
        CurrentView = view;
    }
}
