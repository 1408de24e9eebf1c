// Stand-in for Il2CppInterop: the IL2CPP array of structs that the game hands to managed code,
// held here as a copy of a managed array.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> where T : unmanaged
    {
        private readonly T[] items;

        public Il2CppStructArray(T[] items) => this.items = (T[])items.Clone();

        public static implicit operator Il2CppStructArray<T>(T[] array) => array == null ? null : new Il2CppStructArray<T>(array);

        public static implicit operator T[](Il2CppStructArray<T> array) => (T[])array?.items.Clone();
    }
}
