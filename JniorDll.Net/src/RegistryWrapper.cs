/*
 * Defines the managed data types used for registry work. RegistryListingArgs is a read-only bundle
 * of a listing's handle, count, path and key names. RegistryKey pairs a key name with its id,
 * value, owning Jnior and cached native handle. Registry creates and fills RegistryKey objects.
 * Once a key has a Jnior, setting its Value also writes that value to native code through the
 * handle.
 */
using System;

namespace JniorDll.Net
{
    public class RegistryListingArgs
    {
        private int m_handle;
        private short m_count;
        private string m_path;
        private string[] m_keyNames;

        public RegistryListingArgs(int handle, short count, string path, string[] keyNames)
        {
            m_handle = handle;
            m_count = count;
            m_path = path;
            m_keyNames = keyNames;
        }

        public int Handle
        {
            get
            {
                return m_handle;
            }
        }
        
        public short Count
        {
            get
            {
                return m_count;
            }
        }

        public string Path
        {
            get
            {
                return m_path;
            }
        }

        public string[] KeyNames
        {
            get
            {
                return m_keyNames;
            }
        }
    }

    /// <summary>
    /// Constructors are internal, so code outside this assembly obtains keys through
    /// Registry.GetRegistryKey or Clone.
    /// </summary>
    public class RegistryKey : System.ICloneable
    {

        #region Properties

        public int ID
        {
            set
            {
                this.id = value;
            }
            get
            {
                return this.id;
            }
        }
        public string Key
        {
            set
            {
                key = value;
            }
            get
            {
                return key;
            }
        }
        public string Value
        {
            set
            {
                this.value = value;
                // Only keys with a Jnior forward the value. A null value is stored locally and
                // never sent.
                if (Jnior != null && value != null)
                    jnior_dll_calls.SetRegistryKeyValue(Jnior.GetHandle(), DllSafePointer, value);
            }
            get
            {
                return this.value;
            }
        }

        public Jnior Jnior
        {
            set
            {
                jnior = value;
            }
            get
            {
                return jnior;
            }
        }

        #endregion

        private int id = 0;
        private string key = null;
        private string value = null;
        private Jnior jnior = null;
        /// <summary>
        /// Zero means the handle has not been resolved yet; Registry then looks it up by Key.
        /// </summary>
        private System.IntPtr ptr = System.IntPtr.Zero;

        internal RegistryKey() 
	    {
	    }

        internal RegistryKey(string key)
        {
            this.key = key;
        }

        internal RegistryKey(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public System.IntPtr DllSafePointer
        {
            get
            {
                return ptr;
            }
            set
            {
                ptr = value;
            }
        }

        public override string ToString()
        {
            return "(" + this.id + ") " + key + " - " + this.value;
        }

        /// <summary>
        /// Equality compares ID alone, so keys with different names but the same id are equal, and
        /// two keys still at id 0 are equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            RegistryKey key = obj as RegistryKey;
            if (key == null)
                return false;
            System.Console.WriteLine(key.ToString() + " =? " + this.ToString());
            return key.ID == this.ID;
        }


        #region ICloneable Members

        /// <summary>
        /// The copy gets key, value and id but not Jnior or DllSafePointer. It therefore needs a
        /// fresh handle and does not forward Value sets until a Jnior is assigned.
        /// </summary>
        public object Clone()
        {
            RegistryKey key = new RegistryKey(this.Key, this.Value);
            key.ID = this.id;
            return key;
        }

        #endregion
    }
}
