/*
 * Holds a username, a password and an encode flag in a LOGIN_PROPS struct whose string fields
 * point to ANSI copies in unmanaged memory. It mirrors that struct into an unmanaged block for the
 * native library. Setters change only the managed copy and mark it dirty. DllSafePointer allocates
 * the block once and re-copies the struct into it only while dirty. Getters read through
 * DllSafePointer, so they flush pending sets first and then read the struct back from the block.
 */
using System;
using System.Runtime.InteropServices;

namespace JniorDll.Net
{
    public class LoginProperties
    {
        private jnior_dll_calls.LOGIN_PROPS m_loginProperties = new jnior_dll_calls.LOGIN_PROPS();
        private System.IntPtr m_loginPropertiesPointer = System.IntPtr.Zero;
        /// <summary>
        /// Starts true so the first read of DllSafePointer allocates and fills the block even if no
        /// setter ran.
        /// </summary>
        private bool _changed = true;
        public LoginProperties(string username, string password)
        {
            this.Username = username;
            this.Password = password;
        }


        public string Username
        {
            get
            {
                // Going through DllSafePointer writes any pending change before the struct is read
                // back, so the getter sees the latest set or any change made in the block.
                m_loginProperties = (jnior_dll_calls.LOGIN_PROPS)(System.Runtime.InteropServices.Marshal
                   .PtrToStructure(this.DllSafePointer, typeof(jnior_dll_calls.LOGIN_PROPS)));
                return Marshal.PtrToStringAnsi(this.m_loginProperties.username);
            }
            set
            {
                // Each set allocates a new unmanaged ANSI copy; the struct stores only its
                // pointer.
                m_loginProperties.username = Marshal.StringToHGlobalAnsi(value);
                _changed = true;
            }
        }
        public string Password
        {
            get
            {
                m_loginProperties = (jnior_dll_calls.LOGIN_PROPS)(System.Runtime.InteropServices.Marshal
                    .PtrToStructure(this.DllSafePointer, typeof(jnior_dll_calls.LOGIN_PROPS)));
                return Marshal.PtrToStringAnsi(this.m_loginProperties.password);
            }
            set
            {
                m_loginProperties.password = Marshal.StringToHGlobalAnsi(value);
                _changed = true;
            }
        }
        public bool Encode
        {
            get
            {
                m_loginProperties = (jnior_dll_calls.LOGIN_PROPS)(System.Runtime.InteropServices.Marshal
                    .PtrToStructure(this.DllSafePointer, typeof(jnior_dll_calls.LOGIN_PROPS)));
                return m_loginProperties.encode;
            }
            set
            {
                m_loginProperties.encode = value;
                _changed = true;
            }
        }
        public System.IntPtr DllSafePointer
        {
            get
            {
                if (_changed)
                {
                    // Allocated once, sized from the struct; later flushes reuse the same block.
                    if (this.m_loginPropertiesPointer.Equals(System.IntPtr.Zero))
                    {
                        int size = Marshal.SizeOf(this.m_loginProperties);
                        m_loginPropertiesPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                    }

                    Marshal.StructureToPtr(this.m_loginProperties, m_loginPropertiesPointer, true);
                    _changed = false;
                }
                return m_loginPropertiesPointer;
            }
            set
            {
                // Adopts an existing block: the managed copy is reloaded from it, so later getters
                // and setters start from its contents.
                m_loginPropertiesPointer = value;
                m_loginProperties = (jnior_dll_calls.LOGIN_PROPS)(Marshal.PtrToStructure(this.m_loginPropertiesPointer, typeof(jnior_dll_calls.LOGIN_PROPS)));

            }
        }

    }
}
