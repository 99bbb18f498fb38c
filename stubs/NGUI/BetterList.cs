// Stand-in for NGUI's BetterList<T>: a growable array with public buffer and size. Only the members
// UIScrollViewSystem calls, written from those calls; not NGUI's code.
public class BetterList<T>
{
    public T[] buffer = new T[8];
    public int size = 0;

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item)
    {
        if (size == buffer.Length)
            System.Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }

    public void RemoveAt(int index)
    {
        System.Array.Copy(buffer, index + 1, buffer, index, size - index - 1);
        buffer[--size] = default(T);
    }

    public void Clear()
    {
        size = 0;
    }

    public void Destroy()
    {
        buffer = new T[0];
        size = 0;
    }
}
