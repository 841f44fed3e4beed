/*
 * Orders hosted services so that each comes after every service it depends on. Callers fill
 * HostedServerDependency objects with a type name and the names it depends on, then call
 * GetTopologicalSortOrder. That method builds an adjacency matrix and returns indexes into the
 * input list, dependencies first. Sort keeps picking a vertex with no outgoing edge, outputs it
 * and deletes its row and column; it throws when no such vertex is left, because that means there
 * is a cycle. Names are compared after ToLower.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Runtime
{
    class HostedServerDependency
    {
        protected string hostedServerTypeName;
        protected List<string> dependsOn;

        public HostedServerDependency()
        {
            this.dependsOn = new List<string>();
        }

        public string HostedServerTypeName
        {
            get
            {
                return this.hostedServerTypeName;
            }
            set
            {
                this.hostedServerTypeName = value;
            }
        }

        /// <summary>
        /// Returns the live list, so callers add dependencies by adding to it directly.
        /// </summary>
        public List<string> DependsOn
        {
            get
            {
                return this.dependsOn;
            }
        }
    }

    class HostedServerDependencySorter
    {
        /// <summary>
        /// Holds the original list indexes; it is compacted as vertices are deleted, so a position
        /// here is not an original index.
        /// </summary>
        private int[] vertices;
        /// <summary>
        /// matrix[i, j] = 1 means vertex i depends on vertex j; rows and columns shift along with
        /// vertices.
        /// </summary>
        private int[,] matrix;
        private int numVerts;
        private int[] sortedArray;

        public HostedServerDependencySorter(int size)
        {
            this.vertices = new int[size];
            this.matrix = new int[size, size];
            this.numVerts = 0;
            for (int loopCount = 0; loopCount < size; loopCount++)
            {
                for (int loopCount2 = 0; loopCount2 < size; loopCount2++)
                    this.matrix[loopCount, loopCount2] = 0;
            }

            this.sortedArray = new int[size];
        }

        /// <summary>
        /// Returns the position just filled; calling this more times than the constructor's size
        /// throws IndexOutOfRangeException.
        /// </summary>
        public int AddVertex(int vertex)
        {
            this.vertices[this.numVerts] = vertex;
            return this.numVerts++;
        }

        public void AddEdge(int start, int end)
        {
            this.matrix[start, end] = 1;
        }

        public int[] Sort()
        {
            int orig_nVerts = this.numVerts;

            while (this.numVerts > 0)
            {
                int currentVertex = NoSuccessors();

                if (currentVertex == -1)
                {
                    throw new Exception("Circular reference found in Hosted Server Dependencies.");
                }
                else
                {
                    // Slots fill from the front: the first pick goes to 0, the next to 1, and so
                    // on.
                    this.sortedArray[orig_nVerts - this.numVerts] = this.vertices[currentVertex];
                    DeleteVertex(currentVertex);
                }
            }

            return this.sortedArray;
        }

        public static int[] GetTopologicalSortOrder(List<HostedServerDependency> dependencies)
        {
            HostedServerDependencySorter sorter = new HostedServerDependencySorter(dependencies.Count);
            Dictionary<string, int> processedHostedServers = new Dictionary<string, int>();

            for (int loopCount = 0; loopCount < dependencies.Count; loopCount++)
            {
                // If two entries share a name, regardless of case, the later index wins and the
                // earlier one cannot be found by name.
                processedHostedServers[dependencies[loopCount].HostedServerTypeName.ToLower()] = sorter.AddVertex(loopCount);
            }

            for (int i = 0; i < dependencies.Count; i++)
            {
                if (dependencies[i].DependsOn.Count > 0)
                {
                    for (int j = 0; j < dependencies[i].DependsOn.Count; j++)
                    {
						int item;
                        // An unknown dependency name throws at once; a self-dependency adds edge i
                        // to i, which Sort later reports as circular.
                        if (processedHostedServers.TryGetValue(dependencies[i].DependsOn[j].ToLower(), out item))
                        {
                            sorter.AddEdge(i, item);
                        }
                        else
                        {
                            throw new Exception(String.Format("{0} dependency of {1} not found.", dependencies[i].DependsOn[j], dependencies[i].HostedServerTypeName));
                        }
                    }
                }
            }

            // Example: [A needs B, B] gives edge 0 to 1; row 1 is empty so B comes first, deleting
            // it leaves A free, and the result is {1, 0}.
            return sorter.Sort();
        }

        /// <summary>
        /// Returns the position of the first current row that is all zero, meaning the vertex has
        /// no dependency left, or -1 if every row has one.
        /// </summary>
        private int NoSuccessors()
        {
            int j;
            for (int i = 0; i < this.numVerts; ++i)
            {
                for (j = 0; j < this.numVerts; j++)
                {
                    if (this.matrix[i, j] > 0)
                        break;
                }
                if (j == this.numVerts)
                    return i;
            }
            return -1;
        }

        private void DeleteVertex(int delVert)
        {
            // Deleting the last vertex only needs the count lowered, because rows and columns past
            // numVerts are never read.
            if (delVert != this.numVerts - 1)
            {
                for (int i = delVert; i < this.numVerts - 1; i++)
                {
                    this.vertices[i] = this.vertices[i + 1];
                }
                for (int i = delVert; i < this.numVerts - 1; i++)
                {
                    // Rows are shifted across the full old width first; columns are then shifted
                    // over the numVerts - 1 rows still in use. For example, deleting 0 of 3 moves
                    // rows 1 and 2 up, then columns 1 and 2 left.
                    MoveRowUp(i, this.numVerts);
                }
                for (int i = delVert; i < this.numVerts - 1; i++)
                {
                    MoveColLeft(i, this.numVerts - 1);
                }
            }
            this.numVerts--;
        }

        private void MoveRowUp(int row, int length)
        {
            for (int i = 0; i < length; i++)
            {
                this.matrix[row, i] = this.matrix[row + 1, i];
            }
        }
        private void MoveColLeft(int col, int length)
        {
            for (int i = 0; i < length; i++)
            {
                this.matrix[i, col] = this.matrix[i, col + 1];
            }
        }
    }
}
