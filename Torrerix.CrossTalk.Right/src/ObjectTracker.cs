/*
 * Maps managed objects to the native pointers of their host-side counterparts. Each ObjRef gets a
 * unique ID when it is created and at most one nonzero pointer, set either by Add or later by
 * LinkDelphiObject; pointer 0 means not linked. All list access happens under a lock on mList, and
 * lookups scan the list linearly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrerix.CrossTalk.Right
{
    public class ObjectTracker
    {
        public class ObjRef
        {
            public readonly object Object;
            public readonly UInt64 ID;
            public UInt64 Pointer { get; protected set; }
            protected static UInt64 mIDSeed = 0;
            protected static object mLock = new object();

            public ObjRef(object aObj)
            {
                Object = aObj;
                lock (mLock)
                {
                    // The seed is incremented before use, so the first ID is 1 and 0 is never an
                    // ID.
                    mIDSeed++;
                    ID = mIDSeed;
                }
            }

            public void SetPointer(UInt64 aPtr)
            {
                // A pointer may be set only once; relinking throws.
                if (Pointer > 0)
                {
                    throw new Exception("Object is already linked.");
                }

                Pointer = aPtr;
            }
        }

        protected static List<ObjRef> mList = new List<ObjRef>();

        public static ObjRef Add(object aObj, UInt64 aDelphiPtr = 0)
        {
            // Instances of exactly System.Object are rejected; subclasses are accepted.
            if (aObj.GetType() == typeof(object))
            {
                throw new Exception();
            }

            lock (mList)
            {
                // Objects are compared by identity: adding an object that is already tracked
                // returns its existing ObjRef and ignores aDelphiPtr.
                var lRef = mList.SingleOrDefault(q => q.Object == aObj);

                if (lRef == null)
                {
                    lRef = new ObjRef(aObj);

                    if (aDelphiPtr > 0)
                    {
                        lRef.SetPointer(aDelphiPtr);
                    }

                    mList.Add(lRef);
                }

                return lRef;
            }
        }

        public static ObjRef ByObject(object aObj)
        {
            lock (mList)
            {
                // Single throws if the object is not tracked.
                return mList.Single(q => q.Object == aObj);
            }
        }

        public static ObjRef ByID(UInt64 aID)
        {
            lock (mList)
            {
                return mList.Single(q => q.ID == aID);
            }
        }

        public static ObjRef ByPointer(UInt64 aPtr)
        {
            if (aPtr == 0)
            {
                return null;
            }

            ObjRef lRef;

            lock (mList)
            {
                lRef = mList.SingleOrDefault(q => q.Pointer == aPtr);
            }

            // A nonzero pointer that matches no entry throws, unlike pointer 0, which gives null.
            if (lRef == null)
            {
                throw new Exception("Unable to locate object instance.");
            }

            return lRef;
        }

        public static void Remove(object aObj)
        {
            lock (mList)
            {
                // ByObject takes the same lock again, which the reentrant lock allows on the same
                // thread, and throws for an untracked object.
                var lRef = ByObject(aObj);
                mList.Remove(lRef);
            }
        }

        public static void LinkDelphiObject(UInt64 aID, UInt64 aPtr)
        {
            lock (mList)
            {
                ByID(aID).SetPointer(aPtr);
            }
        }
    }
}
