/*
 * Declares the native reader library's entry points with the cdecl convention and exposes them
 * only inside the assembly. Reader calls them and translates buffers and statuses. Byte arrays go
 * to native code as pointers to managed buffers that the caller has already sized, and read-style
 * calls fill those buffers in place.
 */
using System;
using System.Runtime.InteropServices;

using Marshal = System.Runtime.InteropServices.Marshal;
using UnmanagedType = System.Runtime.InteropServices.UnmanagedType;
namespace TorveRel.Native
{
    internal static class Wrapper
    {
        /// <summary>
        /// Relative library path without extension. DllImport resolves it on the first call, so a
        /// missing library shows up then and not at load.
        /// </summary>
        private const string dllName = "lib/torverel_x32";
        // ------------------------- elrolia.dll entrance routine for device open and close -------------------------
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "elrolia_attach")]
        internal static extern Status elrolia_attach();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "elrolia_detach")]
        internal static extern void elrolia_detach();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rfcom_set_mode")]
        private static extern Status rfcom_set_mode(bool extctl);
        /// <summary>
        /// Maps the managed Mode to the native flag: Mode.Command sends true, and any other mode,
        /// such as Close's Mode.Autonomic, sends false.
        /// </summary>
        internal static Status rfcom_set_mode(Mode extctl)
        {
            return rfcom_set_mode(extctl == Mode.Command);
        }

        /// <summary>
        /// Both arguments are raw pointers; the caller owns and sizes the memory they point to.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rfcom_gen_shared")]
        internal static extern void rfcom_gen_shared(IntPtr k_shared, IntPtr k_public);

        // ------------------------- commands for RFCOM ( radio frequency COMunication ) -----------------------------
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rfcom_connect")]
        internal static extern Status rfcom_connect(ref CardInfo cardInfo);               // enumerates card in the field

        /// <summary>
        /// Takes the UID length apart from the array; CardConnect passes uid.Length so the two
        /// agree.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rfcom_select")]
        internal static extern Status rfcom_select(uint uidsz, byte[] uid, ref CardInfo ptr);  // selects card for working with

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rfcom_disconnect")]
        internal static extern Status rfcom_disconnect();   // break card connection

        /// <summary>
        /// Fills a caller buffer whose first byte is the ATS length, followed by the ATS bytes,
        /// which is how RfcomSetL4 reads it.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rfcom_set_L4")]
        internal static extern Status rfcom_set_L4(byte[] ats);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rfcom_RF_off")]
        internal static extern Status rfcom_RF_off();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mf_auth_cls")]
        internal static extern Status mf_auth_cls(uint blk, KeyType type, byte[] key);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mf_auth_aes")]
        internal static extern Status mf_auth_aes(uint key_no, byte[] key);

        /// <summary>
        /// data must hold a whole block; MifareReadBlock allocates Defines.MfrBlockSize bytes.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mf_read_block")]
        internal static extern Status mf_read_block(uint blk, byte[] data);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mf_write_block")]
        internal static extern Status mf_write_block(uint blk, byte[] data);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mfp_write_perso")]
        internal static extern Status mfp_write_perso(uint blk, byte[] data);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mfp_commit_perso")]
        internal static extern Status mfp_commit_perso();

        /// <summary>
        /// Returns the key number directly rather than a status.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mfp_calc_keyno")]
        internal static extern ushort mfp_calc_keyno(ushort blk, KeyType kt);

        /// <summary>
        /// Duration is an int here, while CfgBeep stores it as a byte.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "cfg_beep")]
        internal static extern Status cfg_beep(byte vol, int dur, byte rep);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "cfg_led")]
        internal static extern Status cfg_led(byte r, byte g, byte b, int msec);

        /// <summary>
        /// rxdat is a caller-allocated buffer and rxlen reports how many bytes were written.
        /// RawCommand passes a 64-byte buffer and copies out only rxlen bytes.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "rfcom_raw_command")]
        internal static extern Status rfcom_raw_command (ushort txlen, [MarshalAs(UnmanagedType.LPArray)] byte[] txdat, [MarshalAs(UnmanagedType.U4)] out uint rxlen, [MarshalAs(UnmanagedType.LPArray)] byte[] rxdat);
    }
}
