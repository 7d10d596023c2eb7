/*
 * Keeps variables in insertion order in a list and also indexes them by Id in a dictionary. Add,
 * Remove and Clear change both collections together so they stay in step. Find by id uses the
 * dictionary, while Find by name scans the list.
 */
using System.Collections;
using System.Collections.Generic;

namespace LunarConsolePlugin
{
    public class CVarList : IEnumerable<CVar>
    {
        readonly List<CVar> m_variables;
        readonly Dictionary<int, CVar> m_lookupById;

        public int Count
        {
            get { return m_variables.Count; }
        }

        public CVarList()
        {
            m_variables = new List<CVar>();
            m_lookupById = new Dictionary<int, CVar>();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when a variable with the same Id is already
        /// present.
        /// </summary>
        public void Add(CVar variable)
        {
            m_variables.Add(variable);
            m_lookupById.Add(variable.Id, variable);
        }

        /// <summary>
        /// Returns false and changes nothing when no variable has this Id.
        /// </summary>
        public bool Remove(int id)
        {
            CVar variable;
            if (m_lookupById.TryGetValue(id, out variable))
            {
                m_lookupById.Remove(id);
                m_variables.Remove(variable);
                return true;
            }

            return false;
        }

        public CVar Find(int id)
        {
            CVar variable;
            return m_lookupById.TryGetValue(id, out variable) ? variable : null;
        }

        /// <summary>
        /// Linear scan that returns the earliest added variable with this exact name, or null when
        /// none matches.
        /// </summary>
        public CVar Find(string name)
        {
            foreach (var variable in m_variables)
            {
                if (variable.Name == name)
                {
                    return variable;
                }
            }
            return null;
        }

        public void Clear()
        {
            m_variables.Clear();
            m_lookupById.Clear();
        }

        /// <summary>
        /// Yields variables in the order they were added.
        /// </summary>
        public IEnumerator<CVar> GetEnumerator()
        {
            return m_variables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_variables.GetEnumerator();
        }
    }
}
