// Stand-in for the object model of Gazelle's native media core (not in the repository): every
// native object lives in a block of unmanaged memory, the members that Gazelle.Clr writes sit at
// fixed offsets in it, it is shared by reference counting, and its events reach the callbacks
// registered on it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace GazelleCore
{
    public abstract unsafe class NativeObject
    {
        private static readonly Dictionary<long, NativeObject> _objects = new Dictionary<long, NativeObject>();
        private static long _lastToken;
        private readonly Dictionary<long, KeyValuePair<string, Action<object>>> _callbacks = new Dictionary<long, KeyValuePair<string, Action<object>>>();
        private int _referenceCount = 1;

        /// <summary>
        /// Allocates the zeroed block; the creator holds the first reference.
        /// </summary>
        protected NativeObject(int size)
        {
            Size = size;
            Address = (long)Marshal.AllocHGlobal(size);
            new Span<byte>((void*)Address, size).Clear();
            lock (_objects)
            {
                _objects.Add(Address, this);
            }
        }

        public long Address { get; }

        public int Size { get; }

        /// <summary>
        /// The live object at this address, or null.
        /// </summary>
        public static NativeObject FromAddress(long address)
        {
            lock (_objects)
            {
                _objects.TryGetValue(address, out var result);
                return result;
            }
        }

        /// <summary>
        /// Writes a member through its address (object address plus member offset); the object
        /// applies the value and reports the change through its PropertyChanged callbacks.
        /// </summary>
        public static void SetMember(long memberAddress, long value)
        {
            NativeObject owner;
            lock (_objects)
            {
                owner = _objects.Values.FirstOrDefault(o => o.Address <= memberAddress && memberAddress < o.Address + o.Size);
            }

            if (owner == null)
            {
                throw new ArgumentException("No native object holds this address.", nameof(memberAddress));
            }

            owner.OnSetMember((int)(memberAddress - owner.Address), value);
        }

        public void AddReference()
        {
            Interlocked.Increment(ref _referenceCount);
        }

        /// <summary>
        /// The last release destroys the object and frees its block.
        /// </summary>
        public void Release()
        {
            if (Interlocked.Decrement(ref _referenceCount) == 0)
            {
                OnDestroy();
                lock (_objects)
                {
                    _objects.Remove(Address);
                }

                Marshal.FreeHGlobal((IntPtr)Address);
            }
        }

        /// <summary>
        /// Registers a callback for the named event and returns its token.
        /// </summary>
        public long Register(string eventName, Action<object> callback)
        {
            var token = Interlocked.Increment(ref _lastToken);
            lock (_callbacks)
            {
                _callbacks.Add(token, new KeyValuePair<string, Action<object>>(eventName, callback));
            }

            return token;
        }

        public void Unregister(long token)
        {
            lock (_callbacks)
            {
                _callbacks.Remove(token);
            }
        }

        protected abstract void OnSetMember(int offset, long value);

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Calls the callbacks of the event on the calling thread.
        /// </summary>
        protected void Raise(string eventName, object args)
        {
            Action<object>[] callbacks;
            lock (_callbacks)
            {
                callbacks = _callbacks.Values.Where(c => c.Key == eventName).Select(c => c.Value).ToArray();
            }

            foreach (var callback in callbacks)
            {
                callback(args);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            Raise("PropertyChanged", propertyName);
        }

        protected byte* Member(int offset)
        {
            return (byte*)Address + offset;
        }
    }
}
