/*
 * Manages registry keys for one Jnior connection through the native library. LoadPtrs resolves a
 * native handle for each key by name and caches it in the key's DllSafePointer. Read and subscribe
 * calls pass the handle array to native code, then FillRegistryKeys copies each handle's id and
 * value back into the managed keys. Writes push each non-null Value into its handle before the
 * write call. Callback wrappers are kept in queues so their delegates stay reachable while native
 * code may call them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JniorDll.Net
{
    public class Registry
    {
        private Jnior m_jnior = null;
        /// <summary>
        /// Name-to-key cache; entries are only added, so a name keeps mapping to the first object
        /// created for it.
        /// </summary>
        private System.Collections.Hashtable m_keysHash = new System.Collections.Hashtable();
        /// <summary>
        /// Nothing dequeues these, so each wrapper and its delegate live as long as this Registry.
        /// </summary>
        private System.Collections.Queue registryCallbackQueue = new System.Collections.Queue();
        private System.Collections.Queue registryListingCallbackQueue = new System.Collections.Queue();

        public Registry(Jnior jnior)
        {
            m_jnior = jnior;
        }

        public void AddRegistryCallback(jnior_dll_calls.RegistryCallback callback)
        {
            RegistryCallbackWrapper regWrapper = new RegistryCallbackWrapper(m_jnior, callback);
            // Enqueued before registration so the delegate is already rooted when native code can
            // first call it.
            registryCallbackQueue.Enqueue(regWrapper);
            jnior_dll_calls.AddRegistryCallback(m_jnior.GetHandle(), regWrapper.m___callback);
        }

        public void AddRegistryListingCallback(jnior_dll_calls.RegistryListingCallback callback)
        {
            RegistryListingCallbackWrapper regWrapper = new RegistryListingCallbackWrapper(m_jnior, callback);
            registryListingCallbackQueue.Enqueue(regWrapper);
            jnior_dll_calls.AddRegistryListingCallback(m_jnior.GetHandle(), regWrapper.m___callback);
        }


        public void AddRegistryKeyCallback(RegistryKey[] keys, jnior_dll_calls.RegistryCallback callback)
        {
            // LoadPtrs runs first so every key has a handle before the array and its length reach
            // native code.
            System.IntPtr[] ptrs = LoadPtrs(keys);
            RegistryCallbackWrapper regWrapper = new RegistryCallbackWrapper(m_jnior, callback);
            registryCallbackQueue.Enqueue(regWrapper);
            jnior_dll_calls.AddRegistryKeyCallback(m_jnior.GetHandle(), ptrs, ptrs.Length, regWrapper.m___callback);
        }

        public RegistryKey GetRegistryKey(string key)
        {
            // A cached key is returned as is; its Value is not re-read from native code.
            if (m_keysHash.ContainsKey(key))
            {
                return (RegistryKey)m_keysHash[key];
            }
            else
            {
                try
                {
                    // A new key gets a handle, then is filled with the id and value native code
                    // holds for it; it is cached only after that succeeds.
                    RegistryKey registryKey = new RegistryKey(key);
                    RegistryKey[] keyArray = { registryKey };

                    System.IntPtr[] keyPtrs = this.LoadPtrs(keyArray);

                    this.FillRegistryKeys(keyPtrs, keyArray);
                    m_keysHash.Add(key, registryKey);
                    // Jnior is set after the fill, so assigning Value inside FillRegistryKeys does
                    // not push the value back to native code.
                    registryKey.Jnior = m_jnior;
                    return registryKey;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Single-key methods wrap the key in a one-element array and reuse the array method.
        /// </summary>
        public int ReadRegistryKey(RegistryKey key, string defaultValue)
        {
            RegistryKey[] keys = { key };
            return ReadRegistryKeys(keys, defaultValue);
        }

        public int ReadRegistryKeyAsync(RegistryKey key, string defaultValue)
        {
            RegistryKey[] keys = { key };
            return ReadRegistryKeysAsync(keys, defaultValue);
        }

        public int ReadRegistryKeys(RegistryKey[] keys, string defaultValue)
        {
            System.IntPtr[] keyPtrs = LoadPtrs(keys);
            // The count is narrowed to short, so at most 32767 keys can be passed in one call.
            int returnStatus = jnior_dll_calls.ReadRegistryKeys(m_jnior.GetHandle(), keyPtrs, (short)keys.Length, defaultValue);
            // Keys are refilled from their handles whatever status came back, and that status is
            // returned unchanged.
            FillRegistryKeys(keyPtrs, keys);
            return returnStatus;
        }

        public int ReadRegistryKeysAsync(RegistryKey[] keys, string defaultValue)
        {
            System.IntPtr[] keyPtrs = LoadPtrs(keys);
            // As in the synchronous version, the fill runs as soon as the call returns and
            // reflects what native code holds at that moment.
            int returnStatus = jnior_dll_calls.ReadRegistryKeysAsync(m_jnior.GetHandle(), keyPtrs, (short)keys.Length, defaultValue);
            FillRegistryKeys(keyPtrs, keys);
            return returnStatus;
        }

        private void FillRegistryKeys(System.IntPtr[] keyPtrs, RegistryKey[] keys)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                // Keys whose handle is still zero are skipped; after LoadPtrs this happens only
                // when GetRegistryKeyHandle returned zero.
                if (keys[i].DllSafePointer.Equals(System.IntPtr.Zero))
                    continue;
                
                keys[i].ID = jnior_dll_calls.GetRegistryKeyId(m_jnior.GetHandle(), keyPtrs[i]);
                // Gives native code a buffer with room for 255 characters for the value text.
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(255);
                jnior_dll_calls.GetRegistryKeyValue(m_jnior.GetHandle(), keyPtrs[i], stringBuilder);
                if (stringBuilder != null)
                {
                    // For a key that already has a Jnior, this assignment also sends the value to
                    // native code through the Value setter.
                    keys[i].Value = stringBuilder.ToString();
                }
            }
        }

        public int SubscribeRegistryKey(RegistryKey key, string defaultValue)
        {
            RegistryKey[] keys = { key };
            return SubscribeRegistryKeys(keys, defaultValue);
        }

        public int SubscribeRegistryKeyAsync(RegistryKey key, string defaultValue)
        {
            RegistryKey[] keys = { key };
            return SubscribeRegistryKeysAsync(keys, defaultValue);
        }

        public int SubscribeRegistryKeys(RegistryKey[] keys, string defaultValue)
        {
            System.IntPtr[] keyPtrs = LoadPtrs(keys);
            int returnStatus = jnior_dll_calls.SubscribeRegistryKeys(m_jnior.GetHandle(), keyPtrs, (short)keys.Length, defaultValue);
            FillRegistryKeys(keyPtrs, keys);
            return returnStatus;
        }

        public int SubscribeRegistryKeysAsync(RegistryKey[] keys, string defaultValue)
        {
            System.IntPtr[] keyPtrs = LoadPtrs(keys);
            int returnStatus = jnior_dll_calls.SubscribeRegistryKeysAsync(m_jnior.GetHandle(), keyPtrs, (short)keys.Length, defaultValue);
            FillRegistryKeys(keyPtrs, keys);
            return returnStatus;
        }

        public int WriteRegistryKey(RegistryKey key)
        {
            RegistryKey[] keys = { key };
            return WriteRegistryKeys(keys);
        }

        public int WriteRegistryKeyAsync(RegistryKey key)
        {
            RegistryKey[] keys = { key };
            return WriteRegistryKeysAsync(keys);
        }

        public int WriteRegistryKeys(RegistryKey[] keys)
        {
            System.IntPtr[] keyPtrs = new System.IntPtr[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                // Resolves the handle inline, as LoadPtrs does, so the value can be set in the
                // same pass.
                if (keys[i].DllSafePointer == System.IntPtr.Zero)
                {
                    keys[i].DllSafePointer = jnior_dll_calls.GetRegistryKeyHandle(m_jnior.GetHandle(), keys[i].Key);
                }

                keyPtrs[i] = keys[i].DllSafePointer;
                // Null values are not sent, and that key's handle keeps whatever value it already
                // held.
                if (keys[i].Value != null)
                {
                    jnior_dll_calls.SetRegistryKeyValue(m_jnior.GetHandle(), keyPtrs[i], keys[i].Value);
                }
            }
            return jnior_dll_calls.WriteRegistryKeys(m_jnior.GetHandle(), keyPtrs, (short)keys.Length);
        }

        public int WriteRegistryKeysAsync(RegistryKey[] keys)
        {
            System.IntPtr[] keyPtrs = new System.IntPtr[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i].DllSafePointer == System.IntPtr.Zero)
                {
                    keys[i].DllSafePointer = jnior_dll_calls.GetRegistryKeyHandle(m_jnior.GetHandle(), keys[i].Key);
                }

                keyPtrs[i] = keys[i].DllSafePointer;
                if (keys[i].Value != null)
                {
                    jnior_dll_calls.SetRegistryKeyValue(m_jnior.GetHandle(), keyPtrs[i], keys[i].Value);
                }
            }
            return jnior_dll_calls.WriteRegistryKeysAsync(m_jnior.GetHandle(), keyPtrs, (short)keys.Length);
        }

        /// <summary>
        /// Handles are looked up only for keys without one. For example, if key A has a cached
        /// handle and key B has zero, only B triggers GetRegistryKeyHandle.
        /// </summary>
        private System.IntPtr[] LoadPtrs(RegistryKey[] keys)
        {
            System.IntPtr[] ret = new System.IntPtr[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i].DllSafePointer == System.IntPtr.Zero)
                {
                    keys[i].DllSafePointer = jnior_dll_calls.GetRegistryKeyHandle(m_jnior.GetHandle(), keys[i].Key);
                }
                ret[i] = keys[i].DllSafePointer;
            }
            return ret;
        }

        /// <summary>
        /// Nothing here returns or stores a listing; the call only passes the path to native code.
        /// </summary>
        public void ListRegistryAsync(string path)
        {
            jnior_dll_calls.ListRegistryAsync(m_jnior.GetHandle(), path);
        }

    }
}
