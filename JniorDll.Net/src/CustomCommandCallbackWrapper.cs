/*
 * Adapts a native custom-command callback into a managed one. The constructor builds a
 * native-facing delegate bound to __onCustomCommandCallback and keeps it in a public field. When
 * native code calls that delegate with a pointer to an argument structure, the handler copies the
 * structure and its byte buffer into managed memory. It then wraps them in CustomCommandArgs and
 * calls the user's callback with the owning Jnior.
 */
using System;
using System.Runtime.InteropServices;

namespace JniorDll.Net
{
    /// <summary>
    /// Read-only snapshot of one callback's arguments; Bytes is a managed copy, so it stays usable
    /// after the native call returns.
    /// </summary>
    public class CustomCommandArgs
    {
        private int m_handle;
        private byte m_returnStatus;
        private short m_count;
        private byte[] m_bytes;

        public CustomCommandArgs(int handle, byte returnStatus, short count, byte[] bytes)
        {
            m_handle = handle;
            m_returnStatus = returnStatus;
            m_count = count;
            m_bytes = bytes;
        }

        public int Handle
        {
            get
            {
                return m_handle;
            }
        }

        public byte ReturnStatus
        {
            get
            {
                return m_returnStatus;
            }
        }

        public short Count
        {
            get
            {
                return m_count;
            }
        }

        public byte[] Bytes
        {
            get
            {
                return m_bytes;
            }
        }
    }
    public class CustomCommandCallbackWrapper
	{
		private Jnior m_jnior = null;
		private jnior_dll_calls.CustomCommandCallback m_customCommandCallback = null;
		/// <summary>
		/// Whoever hands this delegate to native code must keep the wrapper referenced, because a
		/// garbage-collected delegate cannot be called back.
		/// </summary>
		public jnior_dll_calls.__CustomCommandCallback m___customCommandCallback = null;

		public CustomCommandCallbackWrapper(
            Jnior jnior,
            jnior_dll_calls.CustomCommandCallback callback
        )
		{
			m_jnior = jnior;
			m_customCommandCallback = callback;
			m___customCommandCallback = new jnior_dll_calls.__CustomCommandCallback(
                __onCustomCommandCallback
            );
		}

		/// <summary>
		/// ptr must point to a CUSTOM_COMMAND_CALLBACK_ARGS; with no managed callback set, nothing
		/// is read from it.
		/// </summary>
		public void __onCustomCommandCallback(IntPtr ptr)
		{
			if (m_customCommandCallback != null)
			{
                jnior_dll_calls.CUSTOM_COMMAND_CALLBACK_ARGS structure = (jnior_dll_calls.CUSTOM_COMMAND_CALLBACK_ARGS)Marshal.PtrToStructure(
                    ptr,
                    typeof(jnior_dll_calls.CUSTOM_COMMAND_CALLBACK_ARGS)
                );
                // Exactly count bytes are copied from bytePtr, so a count of 4 yields a 4-byte
                // array and a count of 0 yields an empty array.
                byte[] bytes = new byte[structure.count];
                Marshal.Copy(structure.bytePtr, bytes, 0, structure.count);

                CustomCommandArgs args = new CustomCommandArgs(structure.handle, structure.returnStatus, structure.count, bytes);
                m_customCommandCallback(m_jnior, args);
			}
		}

		~CustomCommandCallbackWrapper()
		{}
	}

}
