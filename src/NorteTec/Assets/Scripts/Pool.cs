/*
 * Objects made up front for reuse: the constructor calls create count times to fill the free list.
 * GetElementFromPool takes from the end of that list, and ReturnElementToPool appends with no
 * check for duplicates or for the starting count.
 */
using System.Collections.Generic;

public class Pool<T> where T : class
{
	public delegate T CreateCallback();

	List<T> freeElements;

	//---------------------------
	public Pool(CreateCallback create, int count)
	{
		freeElements = new List<T>(count);
		for(int i = 0; i < count; ++i)
		{
			freeElements.Add(create());
		}
	}

	//---------------------------
	// null when every element is out
	public T GetElementFromPool()
	{
		int last = freeElements.Count - 1;
		if(last < 0)
			return null;

		T element = freeElements[last];
		freeElements.RemoveAt(last);
		return element;
	}

	//---------------------------
	public void ReturnElementToPool(T element)
	{
		freeElements.Add(element);
	}
}
