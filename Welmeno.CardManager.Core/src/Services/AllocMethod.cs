namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// How an unmanaged block was allocated, and so how it is freed.
    /// </summary>
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    }
}
