/*
 * Bundles the two callbacks that LockSelectPage invokes when the user picks the ELock7019 or the
 * ELock7001 lock.
 */
using System;

namespace LockConfigurator.ViewModels
{
    public class LockSelectionNavigationArgs
    {
        public Action OnELock7019Selected   { get; set; }
        //--
        public Action OnELock7001Selected { get; set; }
        //--
        public LockSelectionNavigationArgs(Action onELock7019Selected, Action onELock7001Selected)
        {
            // Either may be null, since the page invokes them with a null check.
            OnELock7019Selected = onELock7019Selected;
            //--
            OnELock7001Selected = onELock7001Selected;
        }
    }
}
