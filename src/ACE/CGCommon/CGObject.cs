using System;
using System.Collections.Generic;

namespace ACE.CGCommon
{
    /// <summary>
    /// NEW and Modified are one value: there is something to save.
    /// </summary>
    public enum SaveStatus
    {
        Unchanged,
        Modified,
        NEW = Modified
    }

    public enum SaveEvent
    {
        Added,
        Updated,
        Deleted
    }

    /// <summary>
    /// Sent with the static CGObject events; the sender is the saved object.
    /// </summary>
    public class CGObjSavedEventArgs : EventArgs
    {
        public CGObjSavedEventArgs(SaveEvent saveEvent)
        {
            Event = saveEvent;
        }

        public SaveEvent Event { get; private set; }
    }

    /// <summary>
    /// Base of the database objects. An object with Id 0 has never been saved. An editable copy
    /// points at the object it was copied from through Original; saving it writes the fields back
    /// over Original.
    /// </summary>
    public abstract class CGObject
    {
        private string dbName;

        protected CGObject(string dbName, string guiName)
        {
            this.dbName = dbName;
            GuiName = guiName;
        }

        protected CGObject(int id, string guiName)
        {
            Id = id;
            GuiName = guiName;
        }

        public static event EventHandler<CGObjSavedEventArgs> AddedToDb;
        public static event EventHandler<CGObjSavedEventArgs> ChangedInDb;
        public static event EventHandler<CGObjSavedEventArgs> DeletedInDb;

        public int Id { get; protected set; }

        /// <summary>
        /// The name given at construction, else the Id as text.
        /// </summary>
        public string DbName
        {
            get { return string.IsNullOrEmpty(dbName) ? Id.ToString() : dbName; }
        }

        public string GuiName { get; set; }

        public CGObject Original { get; set; }

        /// <summary>
        /// Modified (NEW) when never saved or when it differs from Original, else Unchanged.
        /// </summary>
        public SaveStatus DbSaveStatus
        {
            get
            {
                if (Original == null)
                    return Id == 0 ? SaveStatus.Modified : SaveStatus.Unchanged;
                return SameContent(Original) ? SaveStatus.Unchanged : SaveStatus.Modified;
            }
        }

        /// <summary>
        /// A new object is added to the database and the cache; an existing one is changed and
        /// copied back over Original. The hooks do not take the transaction.
        /// </summary>
        public void SaveToDb(object tran = null)
        {
            if (Id == 0)
            {
                AddToDb();
                AddToCache();
                raise(AddedToDb, SaveEvent.Added);
            }
            else
            {
                ChangeInDb();
                if (Original != null)
                    Original.CopyFields(this);
                raise(ChangedInDb, SaveEvent.Updated);
            }
        }

        public void DeleteAndSave(object tran = null)
        {
            DelInDb();
            RemoveFromCache();
            raise(DeletedInDb, SaveEvent.Deleted);
        }

        protected virtual void AddToDb() { }
        protected virtual void ChangeInDb() { }
        protected virtual void DelInDb() { }
        protected virtual void AddToCache() { }
        protected virtual void RemoveFromCache() { }

        /// <summary>
        /// Copies Id, DbName and GuiName; Original is left alone.
        /// </summary>
        protected virtual void CopyFields(CGObject template)
        {
            Id = template.Id;
            dbName = template.dbName;
            GuiName = template.GuiName;
        }

        /// <summary>
        /// Same type and GuiName.
        /// </summary>
        public virtual bool SameContent(object obj)
        {
            CGObject other = obj as CGObject;
            return other != null && other.GetType() == GetType() && other.GuiName == GuiName;
        }

        /// <summary>
        /// Two nulls are the same; one null is not.
        /// </summary>
        public static bool SameContent(CGObject a, CGObject b)
        {
            if (a == null || b == null) return a == b;
            return a.SameContent(b);
        }

        private void raise(EventHandler<CGObjSavedEventArgs> handler, SaveEvent saveEvent)
        {
            if (handler != null) handler(this, new CGObjSavedEventArgs(saveEvent));
        }
    }

    /// <summary>
    /// List of database objects that can drop entries by DbName.
    /// </summary>
    public class CGObjectList<T> : List<T> where T : CGObject
    {
        public void RemoveByDBName(string dbName)
        {
            RemoveAll(o => o.DbName == dbName);
        }
    }
}
