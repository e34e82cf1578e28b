/// <summary>
/// Result of the Xsolla token command: the checkout token and whether it is a sandbox purchase,
/// written after the base result fields. GetSuccessResult builds the success case. ChildBinRead
/// reads the sandbox flag only when the stream's version is 1 or higher.
/// </summary>
public class FMetaCommandGenerateXsollaTokenResult : FMetaCommandResult
{
    public string XsollaToken { get; set; }
    public bool IsSandbox { get; set; }
    
    /// <summary>
    /// Written as the stream version; ChildBinRead uses it to decide whether IsSandbox follows the
    /// token.
    /// </summary>
    private ushort cCurrentBinaryVersion = 1;

    public FMetaCommandGenerateXsollaTokenResult()
        : base()
    {
    }

    public static FMetaCommandGenerateXsollaTokenResult GetSuccessResult(string xsollaToken, bool isSandbox, FMetaCommandDelta delta = null)
    {
        var result = new FMetaCommandGenerateXsollaTokenResult();
        result.Validity = FMetaCommandValidity.Success;
        result.XsollaToken = xsollaToken;
        result.IsSandbox = isSandbox;

        // With a null delta, PlayerDelta is left untouched.
        if (delta != null)
        {
            result.PlayerDelta = delta;
        }

        return result;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);

        var version = reader.ReadUshort();
        
        XsollaToken = reader.ReadNullableString();
        // A stream whose version is 0 ends after the token, so IsSandbox keeps its default of
        // false.
        if (version >= 1)
        {
            IsSandbox = reader.ReadBool();
        }

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(XsollaToken);
        writer.Write(IsSandbox);
    }
}
