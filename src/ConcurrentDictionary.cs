/*
 * Wraps a Dictionary so that every read and write takes the same private lock, letting several
 * threads share one map. Each call is atomic by itself, but ContainsKey followed by the indexer or
 * Add uses two separate lock scopes, so another thread can change the map in between.
 */
using System;
using System.Collections.Generic;

public class ConcurrentDictionary<tkey, tvalue>
{
   private Dictionary<tkey, tvalue> dict;
   private readonly object syncLock = new object();

   public ConcurrentDictionary()
   {
       dict = new Dictionary<tkey,tvalue>();
   }

   public tvalue this[tkey key]
   {
       get
       {
           lock (syncLock)
           {
               // A missing key throws KeyNotFoundException, as Dictionary does; the lock is still
               // released.
               return dict[key];
           }
       }
       set
       {
           lock (syncLock)
           {
               dict[key] = value;
           }
       }
   }

   public int Count
   {
       get
       {
           lock (syncLock)
           {
               return dict.Count;
           }
       }
   }


   public bool ContainsKey(tkey item)
   {
       lock (syncLock)
       {
           return dict.ContainsKey(item);
       }
   }


   public void Add(tkey key, tvalue val)
   {
       lock (syncLock)
       {
           // A key that is already present throws ArgumentException; the indexer setter overwrites
           // instead.
           dict.Add(key, val);
       }
   }


   public void Remove(tkey key)
   {
       lock (syncLock)
       {
           dict.Remove(key);
       }
   }


   public void Clear()
   {
       lock (syncLock)
       {
           dict.Clear();
       }
   }

   public tkey[] GetKeysArray()
   {
	   lock (syncLock)
	   {
		   // The keys are copied under the lock, so the caller gets a snapshot it can loop over
		   // while other threads keep changing the map.
		   tkey[] retArray = new tkey[dict.Keys.Count];
		   dict.Keys.CopyTo(retArray, 0);
		   return retArray;
	   }
   }
}
