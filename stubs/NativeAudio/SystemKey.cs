// Stand-in for the native system key object of the PixAudio engine. It holds nothing.
public unsafe struct CPixSystemKey
{
    private int m_handle;

    public CPixSystemKey* Construct()
    {
        fixed (CPixSystemKey* self = &this)
            return self;
    }

    public void Destruct()
    {
    }
}
