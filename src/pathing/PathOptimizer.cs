/*
 * Turns a dense list of 2D waypoints into a shorter path. GetCornerPath first splits the input
 * into a linked chain of PathNode segments, one per straight run between direction changes.
 * OptimizePathNodes then sweeps that chain from both ends, and OptimizeBetween relinks or adds
 * nodes wherever the caller's line-of-sight delegate accepts a straight hop between two segments'
 * detail points. GetPathFromNodes flattens the chain back into points. The compare lists and
 * result points are instance scratch state that every OptimizeBetween call overwrites.
 */
using System.Collections.Generic;

namespace pathing
{
    public class PathOptimizer
    {
        /// <summary>
        /// Line-of-sight test supplied by the caller; a shortcut between two points is accepted
        /// only when it returns true.
        /// </summary>
        public delegate bool PathLOS(UnityEngine.Vector2 p1, UnityEngine.Vector2 p2);

        /// <summary>
        /// Scratch outputs filled by GetShortcutWalkingBothDirections and read straight after by
        /// OptimizeBetween.
        /// </summary>
        private UnityEngine.Vector2 m_resultPointA;
        private UnityEngine.Vector2 m_resultPointB;

        /// <summary>
        /// Reused on every comparison, so they are cleared before being filled rather than
        /// reallocated.
        /// </summary>
        private List<UnityEngine.Vector2> m_comparePointsA;
        private List<UnityEngine.Vector2> m_comparePointsB;

        private readonly PathLOS m_pathLOSFn;

        //=====================================================================
        // C'tor
        //=====================================================================

        public PathOptimizer(PathLOS pathLOSFn)
        {
            m_comparePointsA = new List<UnityEngine.Vector2>();
            m_comparePointsB = new List<UnityEngine.Vector2>();

            m_pathLOSFn = pathLOSFn;
        }

        //=====================================================================
        // Accessors
        //=====================================================================

        public List<UnityEngine.Vector2> GetOptimizedPath(ref List<UnityEngine.Vector2> detailedPath, int maxIterations)
        {
            // Fewer than two input points give a null head: there is nothing to optimize.
            PathNode head = GetCornerPath(ref detailedPath);
            // A pass that changes nothing ends the loop early. Otherwise the post-decrement allows
            // maxIterations + 1 passes: with 2, the checks see 2, 1 and 0, giving three passes.
            do
            {
                if (head == null || !OptimizePathNodes(head))
                {
                    break;
                }
            }
            while (maxIterations-- > 0);

            // A null head yields an empty list.
            return GetPathFromNodes(head);
        }

        //=====================================================================
        // Private Functions
        //=====================================================================

        private bool OptimizePathNodes(PathNode node)
        {
            // Taken from the passed node, so the sweep covers the whole chain whichever node the
            // caller holds.
            PathNode head = node.GetHead();
            PathNode tail = node.GetTail();

            bool optimizedPath = false;

            // from left to right
            for (PathNode curr = head; curr != null; curr = curr.Next)
            {
                if (curr == tail)
                {
                    break;
                }

                // Each segment is compared with every later segment, starting from the far end, so
                // the longest possible skip is tried first.
                for (PathNode other = tail; other != null; other = other.Before)
                {
                    if (curr == other)
                    {
                        break;
                    }

                    if (OptimizeBetween(curr, other))
                    {
                        optimizedPath = true;
                    }
                }

                // OptimizeBetween may relink nodes, so the tail is re-read through curr instead of
                // reusing the old one.
                tail = curr.GetTail();
            }

            head = node.GetHead();
            tail = node.GetTail();

            // from right to left
            for (PathNode other = tail; other != null; other = other.Before)
            {
                if (head == other)
                {
                    break;
                }

                for (PathNode curr = head; curr != null; curr = curr.Next)
                {
                    if (curr == other)
                    {
                        break;
                    }

                    if (OptimizeBetween(curr, other))
                    {
                        optimizedPath = true;
                    }
                }

                head = other.GetHead();
            }

            return optimizedPath;
        }

        private bool OptimizeBetween(PathNode nodeA, PathNode nodeB)
        {
            // Puts the two nodes in path order, so nodeA is the earlier segment whatever order the
            // callers pass them in.
            if (!nodeB.ComesAfter(nodeA))
            {
                PathNode temp = nodeA;
                nodeA = nodeB;
                nodeB = temp;
            }

            m_comparePointsA.Clear();
            m_comparePointsB.Clear();

            nodeA.GetDetailPoints(ref m_comparePointsA, 1);
            nodeB.GetDetailPoints(ref m_comparePointsB, 1);

            if (GetShortcutWalkingBothDirections(ref m_comparePointsA, ref m_comparePointsB, ref m_resultPointA, ref m_resultPointB))
            {
                // Vector2.Equals is an exact component match, unlike the rounded comparison in
                // pointsEqual.
                bool isSameAsFrom = m_resultPointA.Equals(nodeA.StartPoint);
                bool isSameAsTo = m_resultPointB.Equals(nodeB.EndPoint);

                if (isSameAsFrom && isSameAsTo)
                {
                    PathNode newNode = new PathNode();
                    newNode.Before = nodeA.Before;
                    newNode.Next = nodeB.Next;
                    newNode.StartPoint = m_resultPointA;
                    newNode.EndPoint = m_resultPointB;
                }
                else if (isSameAsFrom)
                {
                    // The shortcut starts at nodeA's own start, so nodeA becomes the shortcut
                    // itself and nodeB is trimmed to begin where it lands. Linking the two
                    // directly drops any nodes that lay between them.
                    nodeB.StartPoint = m_resultPointB;
                    nodeA.EndPoint = m_resultPointB;

                    nodeA.Next = nodeB;
                    nodeB.Before = nodeA;
                }
                else if (isSameAsTo)
                {
                    // Mirror case: nodeA is cut at the shortcut's start and nodeB, which already
                    // ends at the shortcut's end, becomes the shortcut.
                    nodeA.EndPoint = m_resultPointA;
                    nodeB.StartPoint = m_resultPointA;

                    nodeA.Next = nodeB;
                    nodeB.Before = nodeA;
                }
                else
                {
                    // Neither end matches, so both nodes are trimmed and a new node bridges
                    // nodeA's new end to nodeB's new start.
                    PathNode newNode = new PathNode();
                    newNode.Before = nodeA;
                    newNode.Next = nodeB;

                    nodeA.EndPoint = m_resultPointA;
                    nodeB.StartPoint = m_resultPointB;

                    newNode.StartPoint = nodeA.EndPoint;
                    newNode.EndPoint = nodeB.StartPoint;
                }

                // Reports a change in every accepted case, which keeps GetOptimizedPath iterating.
                return true;
            }

            return false;
        }

        private List<UnityEngine.Vector2> GetPathFromNodes(PathNode node)
        {
            if (node == null)
            {
                return new List<UnityEngine.Vector2>();
            }

            if (!node.IsHead())
            {
                node = node.GetHead();
            }

            // Only the head contributes its start point; each node then adds its end, which relies
            // on each start equaling the previous end.
            List<UnityEngine.Vector2> path = new List<UnityEngine.Vector2>();

            path.Add(node.StartPoint);
            path.Add(node.EndPoint);

            while (node.Next != null)
            {
                node = node.Next;
                path.Add(node.EndPoint);
            }

            return path;
        }

        private PathNode GetCornerPath(ref List<UnityEngine.Vector2> detailedPath)
        {
            PathNode head = null;

            int currStep = 0;
            // Caps the loop at 998 iterations, bounding the work for any input.
            int maxStep = 999;

            int prevCornerIndex = 0;

            // i jumps to the index where the last segment ended, so input points are never
            // revisited. Fewer than two points means no iterations and a null result.
            for (int i = 0; i < detailedPath.Count - 1; i = prevCornerIndex)
            {
                if (++currStep >= maxStep)
                {
                    break;
                }

                if (head != null)
                {
                    head.Next = new PathNode();
                    head = head.Next;
                }
                else
                {
                    head = new PathNode();
                }

                int fromIndex;
                int cornerIndex;

                // Example: (0,0),(1,0),(2,0),(2,1),(2,2),(3,3) gives corners at 2 and 4, so nodes
                // (0,0)→(2,0) and (2,0)→(2,2) are built, and i becomes 4. The next call finds no
                // further corner and adds (2,2)→(3,3).
                if (GetNextSegmentToOptimise(ref detailedPath, i, out fromIndex, out cornerIndex, out prevCornerIndex))
                {
                    head.StartPoint = detailedPath[fromIndex];
                    head.EndPoint = detailedPath[cornerIndex];

                    head.Next = new PathNode();
                    head = head.Next;
                    head.StartPoint = detailedPath[cornerIndex];
                    head.EndPoint = detailedPath[prevCornerIndex];
                }
                else
                {
                    head.StartPoint = detailedPath[fromIndex];
                    head.EndPoint = detailedPath[prevCornerIndex];
                }
            }

            return (head != null) ? head.GetHead() : null;
        }

        private bool GetNextSegmentToOptimise(ref List<UnityEngine.Vector2> path, int sIndex, out int fromIndex, out int cornerIndex, out int toIndex)
        {
            int tempFromIndex = FindNextCornerIndex(ref path, sIndex);

            // Reaching the final index means no direction change remained, so one segment runs to
            // the end of the path.
            if (tempFromIndex == path.Count - 1) // the last segment doesn't have a end corner
            {
                fromIndex = sIndex;
                toIndex = path.Count - 1;
                cornerIndex = fromIndex + ((toIndex - fromIndex) >> 1);
                return false;
            }

            // The second search starts at the corner itself, so it returns where the following
            // straight run ends.
            int tempToIndex = FindNextCornerIndex(ref path, tempFromIndex);

            fromIndex = sIndex;
            cornerIndex = tempFromIndex;
            toIndex = tempToIndex;

            return true;
        }

        private int FindNextCornerIndex(ref List<UnityEngine.Vector2> path, int sIndex)
        {
            UnityEngine.Vector2 startingDirecton = UnityEngine.Vector2.zero;
            for (int i = sIndex; i < path.Count - 1; i++)
            {
                UnityEngine.Vector2 start = path[i];
                UnityEngine.Vector2 end = path[i + 1];
                UnityEngine.Vector2 dir;

                GetDirection(ref start, ref end, out dir);

                // Normalize leaves a zero vector for repeated points, so leading duplicates are
                // skipped until a real direction appears. A duplicate later on gives a zero
                // direction, which differs from the start direction and counts as a corner.
                if (UnityEngine.Mathf.Abs(startingDirecton.magnitude) < 0.001f)
                {
                    startingDirecton = dir;
                }
                else
                {
                    if (!IsSameDirection(ref startingDirecton, ref dir))
                    {
                        // Returns the index of the point where the direction changed, which is the
                        // corner.
                        return i;
                    }
                }
            }

            // No change found: the whole rest of the path is one straight run.
            return path.Count - 1;
        }

        private void GetDirection(ref UnityEngine.Vector2 position, ref UnityEngine.Vector2 nextPosition, out UnityEngine.Vector2 direction)
        {
            direction = nextPosition - position;
            direction.Normalize();
        }

        private bool IsSameDirection(ref UnityEngine.Vector2 dir1, ref UnityEngine.Vector2 dir2)
        {
            // Compares unit vectors per component with a 0.01 tolerance, so slightly noisy runs
            // still count as straight.
            return (UnityEngine.Mathf.Abs(dir1.x - dir2.x) < .01f) && (UnityEngine.Mathf.Abs(dir1.y - dir2.y) < .01f);
        }

        private bool pointsEqual(ref UnityEngine.Vector2 a, ref UnityEngine.Vector2 b)
        {
            // Points rounding to the same integer cell count as equal, e.g. (1.4, 2.0) and (0.6,
            // 2.2) both give (1, 2).
            return (UnityEngine.Mathf.RoundToInt(a.x) == UnityEngine.Mathf.RoundToInt(b.x)) && (UnityEngine.Mathf.RoundToInt(a.y) == UnityEngine.Mathf.RoundToInt(b.y));
        }

        private bool GetShortcutWalkingBothDirections(ref List<UnityEngine.Vector2> pointsA, ref List<UnityEngine.Vector2> pointsB, ref UnityEngine.Vector2 resultPointA, ref UnityEngine.Vector2 resultPointB)
        {
            // from a to b

            for (int i = 0; i < pointsA.Count; i++)
            {
                // For each point of A in order, B is scanned from its last point back, so the
                // first accepted pair reaches as far into B as possible.
                for (int j = pointsB.Count - 1; j >= 0; j--)
                {
                    UnityEngine.Vector2 startPoint = pointsA[i];
                    UnityEngine.Vector2 endPoint = pointsB[j];

                    // Pairs in the same integer cell are skipped before the delegate is called, so
                    // no zero-length shortcut is produced.
                    if (pointsEqual(ref startPoint, ref endPoint))
                    {
                        continue;
                    }

                    if (m_pathLOSFn(startPoint, endPoint))
                    {
                        int p1Index = i;
                        int p2Index = j;

                        int curveLenght = p2Index - p1Index;

                        // Accepted only when the B index exceeds the A index. With three points
                        // each, (A0,B2) and (A0,B1) qualify but (A0,B0) does not.
                        if (curveLenght > 0)
                        {
                            resultPointA = startPoint;
                            resultPointB = endPoint;
                            return true;
                        }

                    }
                }
            }

            // from b to a
            for (int i = 0; i < pointsB.Count; i++)
            {
                // Mirror pass that scans A from its end for each B point, accepting only when the
                // A index exceeds the B index. Equal indices are never accepted in either pass.
                for (int j = pointsA.Count - 1; j >= 0; j--)
                {
                    UnityEngine.Vector2 startPoint = pointsA[j];
                    UnityEngine.Vector2 endPoint = pointsB[i];

                    if (pointsEqual(ref startPoint, ref endPoint))
                    {
                        continue;
                    }

                    if (m_pathLOSFn(startPoint, endPoint))
                    {
                        int p1Index = j;
                        int p2Index = i;

                        int curveLenght = p1Index - p2Index;

                        if (curveLenght > 0)
                        {
                            resultPointA = startPoint;
                            resultPointB = endPoint;
                            return true;
                        }

                    }
                }
            }

            // No qualifying pair was found, so the result points are left as they were.
            return false;
        }
    }
}
