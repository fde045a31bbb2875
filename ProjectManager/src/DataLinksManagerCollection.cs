using System;
using System.Collections.Generic;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
   /// <summary>
   /// This is the helper class that implements the functionality to manage of the DataLinksMgr objects.
   /// </summary>
   public class DataLinksManagerCollection : IEnumerable<DataLinksManager>
   {
      /// <summary>
      /// A map of all the datalinks manager.
      /// </summary>
      private Dictionary<string, DataLinksManager> m_dlms;
      /// <summary>
      /// A map of DataLinksMgr names and their references
      /// </summary>
      private Dictionary<string, int> m_refs;

      /// <summary>
      /// Constructor for the DataLinksMgrCollection object.
      /// </summary>
      public DataLinksManagerCollection()
      {
         // Names compare case-insensitively, so "Proj" and "PROJ" share one manager and one count.
         m_dlms = new Dictionary<string, DataLinksManager>(StringComparer.InvariantCultureIgnoreCase);
         m_refs = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
      }

      /// <summary>
      /// Gets the number of DataLinksMgr objects managed by the collection.
      /// </summary>
      public int Count
      {
         get
         {
            return m_dlms.Count;
         }
      }

      /// <summary>
      /// Gets a value indicating whether the collection is read-only.
      /// </summary>
      public bool IsReadOnly
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// Adds an name and the DataLinksMgr object to the end of the collection.
      /// </summary>
      /// <param name="strName">The name of the Datalinks</param>
      /// <param name="item">The DataLinksMgr object to be added to the end of the collection.</param>
      public void Add(string strName, DataLinksManager item)
      {
         // A null or empty name or a null manager is ignored, and no count changes.
         if (string.IsNullOrEmpty(strName) || item == null)
         {
            return;
         }
         // If the name is already present, the passed manager is not stored. The existing one is
         // kept and only its count goes up.
         if (!m_dlms.ContainsKey(strName))
         {
            m_dlms.Add(strName, item);
            m_refs.Add(strName, 0);
         }
         // The count equals the number of Adds not yet matched by a Remove for this name.
         m_refs[strName] = m_refs[strName] + 1;
      }

      /// <summary>
      ///  Removes all items from the collection.
      /// </summary>
      public void Clear()
      {
         // need to close each object first
         foreach (KeyValuePair<string, DataLinksManager> pair in m_dlms)
         {
            DataLinksManager dlm = pair.Value;
            if (dlm != null)
            {
               dlm.Close();
               dlm.Dispose();
            }
         }
         // now clear all references to the objects
         m_dlms.Clear();
         m_refs.Clear();
      }

      /// <summary>
      /// Returns a value indicating whether the specified Datalinksmanager is found in the collection.
      /// </summary>
      /// <param name="strName">The name of the datalinks manager to locate in the collection.</param>
      /// <returns>A Boolean value indicating whether the specified datalinks is found in the collection.</returns>
      public bool Contains(string strName)
      {
         if (string.IsNullOrEmpty(strName))
         {
            return false;
         }
         return m_dlms.ContainsKey(strName);
      }

      /// <summary>
      /// Removes the first occurrence of a specific DataLinksMgr object from the collection.
      /// </summary>
      /// <param name="strName">The name of the DataLinks to remove from the collection.</param>
      /// <returns>true if item is successfully removed; otherwise, false. Also returns false if item was not found in the collection.</returns>
      public bool Remove(string strName)
      {
         if (string.IsNullOrEmpty(strName))
         {
            return false;
         }
         DataLinksManager dlm = null;
         if (m_dlms.TryGetValue(strName, out dlm))
         {
            if (dlm != null)
            {
               // see if its really time to throw it away
               int refcount = m_refs[strName] - 1;
               if (refcount <= 0)
               {
                  m_dlms.Remove(strName);
                  m_refs.Remove(strName);
                  dlm.Close();
                  dlm.Dispose();
               } else
               {
                  m_refs[strName] = refcount;
               }
               return true;

            }
         }
         return false;
      }

      /// <summary>
      /// Returns an enumerator that iterates through the collection.
      /// </summary>
      /// <returns>An IEnumerator interface that can be used to iterate through the collection.</returns>
      public IEnumerator<DataLinksManager> GetEnumerator()
      {
        // Yields each manager once, however many references it has.
        return m_dlms.Values.GetEnumerator();
      }

      #region IEnumerable Members

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_dlms.Values.GetEnumerator();
        }

      #endregion

      /// <summary>
      /// Gets the datalinksmanager object with the specified name.
      /// </summary>
      /// <param name="strName">The name of the miDataLinks object to get.</param>
      /// <returns>The DataLinksMgr object associted with the specified name.</returns>
        public DataLinksManager this[string strName]
      {
         get
         {
            DataLinksManager dlm = null;
            if (!string.IsNullOrEmpty(strName))
            {
               m_dlms.TryGetValue(strName, out dlm);
            }
            return dlm;
         }
      }
   }
}
