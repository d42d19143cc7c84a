// Stand-in for Unity.Collections: the scripts import the namespace but use none of its containers; Allocator gives it a type.
namespace Unity.Collections
{
    public enum Allocator { }
}
