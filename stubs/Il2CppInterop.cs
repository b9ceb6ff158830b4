// Doublure d'Il2CppInterop, qu'aucun registre ne sert ici : les objets et tableaux IL2CPP
// sont ici des objets et tableaux .NET.
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        /// <summary>L'objet vu comme un T, null s'il n'en est pas un.</summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T>(T[] items) where T : unmanaged
    {
        private readonly T[] _items = (T[])items.Clone();

        public int Length => _items.Length;

        public T this[int index] => _items[index];

        public static implicit operator Il2CppStructArray<T>(T[] items) => new(items);
    }
}
