using System;
using System.Collections.Generic;

namespace Cheetah
{
	/// <summary>
	/// Numbers the resource classes for the network. Ids are positions in the list of this
	/// assembly's non-abstract IResource classes ordered by full name, so both ends agree.
	/// </summary>
	public class Factory
	{
		List<Type> types = new List<Type>();

		public Factory()
		{
			foreach(Type t in typeof(Factory).Assembly.GetTypes())
			{
				if(!t.IsAbstract && typeof(IResource).IsAssignableFrom(t))
					types.Add(t);
			}
			types.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
		}

		public short GetClassId(Type t)
		{
			int id = types.IndexOf(t);
			if(id < 0)
				throw new Exception("unknown class: " + t);
			return (short)id;
		}

		/// <summary>
		/// An id outside the list throws ArgumentOutOfRangeException.
		/// </summary>
		public Type GetType(short id)
		{
			return types[id];
		}
	}
}
