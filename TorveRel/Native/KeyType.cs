/*
 * Key-selection and reader-mode enums, each numbered from zero.
 */
namespace TorveRel.Native
{
    public enum KeyType
    {
        MfrKeyA = 0,
        MfrKeyB
    }

    public enum Mode
    {
        Autonomic = 0,
        Command
    }
}
