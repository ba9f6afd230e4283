/*
 * Defines the four tree rotation kinds, numbered one to four, the tree's node type, and the
 * callback type invoked on each node during a walk.
 */
namespace Microsoft.Collections.Generic
{
    internal enum TreeRotation
    {
        LeftRotation = 1,
        RightRotation = 2,
        RightLeftRotation = 3,
        LeftRightRotation = 4,
    }

    internal class TreeSet<T>
    {
        internal class Node
        {
        }
    }

    /**
     * Called as we walk the nodes of the tree.  Returning false indicates that we should
     * abort the traversal.
     */
    internal delegate bool TreeWalkAction<T>(TreeSet<T>.Node node);
}
