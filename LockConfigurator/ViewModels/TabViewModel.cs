/*
 * Pairs a tab's header text with the object shown as its content.
 */
namespace LockConfigurator.ViewModels;

public class TabViewModel
{
    public string Header { get; set; }
    public object Content { get; set; }
}
