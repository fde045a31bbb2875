// Native layer of the 3D plant objects, written in C#: the native half of AcPpValue. A value is plain data of 24 bytes.
internal partial struct AcPpValue
{
    private static unsafe void AcPpValue_Wrapper_CopyAssign(AcPpValue* destination, AcPpValue* source)
    {
        System.Buffer.MemoryCopy(source, destination, sizeof(AcPpValue), sizeof(AcPpValue));
    }

    /// <summary>
    /// The value owns nothing; destroying it leaves it empty.
    /// </summary>
    private static unsafe void AcPpValue_Wrapper_Destruct(AcPpValue* target)
    {
        *target = default(AcPpValue);
    }
}
