// Stand-in for Il2CppInterop, the managed wrappers that MelonLoader puts around the game's IL2CPP
// objects. Here every object is a plain managed one and its Pointer is a counter.
using System;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>
    /// The base of every wrapped object: a Pointer of its own, and WasCollected once it is destroyed.
    /// </summary>
    public class Il2CppObjectBase
    {
        private static long _lastPointer;

        public IntPtr Pointer { get; internal set; } = NewPointer();
        public bool WasCollected { get; internal set; }

        internal static IntPtr NewPointer() => new IntPtr(Interlocked.Increment(ref _lastPointer));

        /// <summary>The object as a T, or null where it is not one.</summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A fixed-size array of structs.</summary>
    public sealed class Il2CppStructArray<T> where T : struct
    {
        private readonly T[] _items;

        public Il2CppStructArray(long size) { _items = new T[size]; }

        public T this[int index] { get => _items[index]; set => _items[index] = value; }
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppObjectExtensions
    {
        /// <summary>The object's class, whose Name is the class name.</summary>
        public static Type GetIl2CppType(this InteropTypes.Il2CppObjectBase obj) => obj.GetType();
    }
}
