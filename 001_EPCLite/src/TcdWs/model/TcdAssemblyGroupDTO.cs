/*
 * Holds assembly-group nodes and turns a flat list of them into a name-sorted list or a tree. Both
 * helpers sort the caller's list in place by name. CreateTree then links each node under its
 * parent through node_id and parent_node_id.
 */
using System;
using System.Collections.Generic;

namespace TcdWs.model
{
    public class TcdAssemblyGroupDTO
    {
        public int node_id { get; set; }
        public string name { get; set; } = "";
        public int parent_node_id { get; set; }
        public int count_items { get; set; }
        public int count_children { get; set; }
        public string type { get; set; } = "";

        public List<TcdAssemblyGroupDTO> children { get; set; } = new List<TcdAssemblyGroupDTO>();

        public static List<TcdAssemblyGroupDTO> CreateList(List<TcdAssemblyGroupDTO> srcList)
        {
            // Sorts the passed list itself, not a copy, and a null name can throw. The returned
            // list is new but holds the same objects.
            srcList.Sort(delegate (TcdAssemblyGroupDTO x, TcdAssemblyGroupDTO y)
            {
                return x.name.CompareTo(y.name);
            });

            var retval = new List<TcdAssemblyGroupDTO>();

            foreach ( var item in srcList)
            {
                retval.Add(item);
            }

            return retval;
        }

        public static List<TcdAssemblyGroupDTO> CreateTree(List<TcdAssemblyGroupDTO> srcList)
        {
            srcList.Sort(delegate (TcdAssemblyGroupDTO x, TcdAssemblyGroupDTO y)
            {
                return x.name.CompareTo(y.name);
            });


            // create a dictionary of all records
            var dictAll = new Dictionary<int, TcdAssemblyGroupDTO>();
            var retval = new List<TcdAssemblyGroupDTO>();

            // populate dictionary
            foreach ( var item in srcList)
            {
                dictAll[item.node_id] = item;
                if ( item.parent_node_id == 0)
                {
                    retval.Add(item);
                }
            }

            // A node whose parent id is absent is attached nowhere and drops out. For example,
            // given 1 (parent 0), 2 (parent 1) and 3 (parent 9), the result is [1], with 2 as its
            // child. Children are appended, so nodes should arrive with empty children lists.
            foreach ( var item in dictAll.Values)
            {
                if ( item.parent_node_id != 0 && dictAll.ContainsKey(item.parent_node_id))
                {
                    dictAll[item.parent_node_id].children.Add(item);
                }
            }

            dictAll.Clear();

            return retval;
        }
    }
}
