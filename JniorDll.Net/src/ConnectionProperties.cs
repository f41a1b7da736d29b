/*
 * Holds connection settings in a managed struct and mirrors them into one unmanaged block, whose
 * pointer is what native calls such as Connect receive. Setters change only the managed copy and
 * raise a changed flag. DllSafePointer allocates the block on first use and copies the struct into
 * it only while that flag is set. The Host and Port getters read through DllSafePointer, so they
 * first flush pending changes and then return what the unmanaged block holds.
 */
using System;
using System.Runtime.InteropServices;

namespace JniorDll.Net
{
    /// <summary>
    /// Keeps a CONNECTION_PROPS in unmanaged memory for the native library, as LoginProperties
    /// keeps its LOGIN_PROPS. Host is stored as an unmanaged ANSI copy.
    /// </summary>
    public class ConnectionProperties
    {
        private jnior_dll_calls.CONNECTION_PROPS m_connectionProperties = new jnior_dll_calls.CONNECTION_PROPS();
        private System.IntPtr m_connectionPropertiesPointer = System.IntPtr.Zero;
        /// <summary>
        /// Starts true and is set again by each setter; it is cleared once the struct has been
        /// copied into the unmanaged block.
        /// </summary>
        private bool _changed = true;

        public ConnectionProperties(string host, int port, int retryCount, int retryInterval)
        {
            this.Host = host;
            this.Port = port;
            // The retry fields have no setters and do not raise the flag themselves. They still
            // reach unmanaged memory because the Host and Port setters above have already marked
            // the struct as changed.
            m_connectionProperties.retryCount = retryCount;
            m_connectionProperties.retryInterval = retryInterval;
        }

        public string Host
        {
            get
            {
                // The struct is reloaded from the unmanaged block, so the host pointer read next
                // is the one stored there.
                m_connectionProperties = (jnior_dll_calls.CONNECTION_PROPS)(Marshal
                    .PtrToStructure(this.DllSafePointer, typeof(jnior_dll_calls.CONNECTION_PROPS)));
                return Marshal.PtrToStringAnsi(this.m_connectionProperties.host);
            }
            set
            {
                m_connectionProperties.host = Marshal.StringToHGlobalAnsi(value);
                _changed = true;
            }
        }
        public int Port
        {
            get
            {
                m_connectionProperties = (jnior_dll_calls.CONNECTION_PROPS)(Marshal
                    .PtrToStructure(this.DllSafePointer, typeof(jnior_dll_calls.CONNECTION_PROPS)));
                return m_connectionProperties.port;
            }
            set
            {
                m_connectionProperties.port = value;
                _changed = true;
            }
        }
        public System.IntPtr DllSafePointer
        {
            get
            {
                if (_changed)
                {
                    // The block is allocated once, sized to the marshalled struct, and every later
                    // flush reuses it.
                    if (this.m_connectionPropertiesPointer.Equals(System.IntPtr.Zero))
                    {
                        int size = Marshal.SizeOf(this.m_connectionProperties);
                        m_connectionPropertiesPointer = Marshal.AllocHGlobal(size);
                    }

                    // Writing into the same block keeps any pointer handed out earlier valid, and
                    // that pointer now shows the new values.
                    Marshal.StructureToPtr(this.m_connectionProperties, m_connectionPropertiesPointer, true);
                    _changed = false;
                }
                return m_connectionPropertiesPointer;
            }
        }
    }
}
