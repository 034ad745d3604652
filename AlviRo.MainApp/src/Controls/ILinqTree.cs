/*
 * Declares a tree node that lists its children and exposes its parent.
 */
using System.Collections.Generic;

namespace AlviRo.MainApp.Controls
{
    public interface ILinqTree<T>
    {
        IEnumerable<T> Children();
        T Parent { get; }
    }
}
