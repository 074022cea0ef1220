/*
 * Enums with explicit numeric values; the work-mode values jump from 1 to 5.
 */
namespace LockConfigurator.ViewModels
{
    public enum ELock7001WorkMode
    {
        FreeLocker = 0,
        PersonalLocker_ProgrammingCard = 1,
        FreeLockerUniqueNumber = 5
    }

    public enum ELock7001KeyType
    {
        KeyA = 0,
        KeyB = 1
    }
}
