/*
 * Adds batch tracking to a session and converts between the two types by writing one out and
 * reading it back.
 */
using BXPCoreUtil;
using TangoMeta;
using TangoRules;

namespace TangoMeta {
  /// <summary>
  /// A session together with its batch tracking state
  /// </summary>
  public class TangoSessionDocument : FTangoSession {
    public int LastSuccessfulBatchId { get; set; }
    /// <summary>
    /// This is set to true when a batch has been received from the client where IsEnding = true.  Sessions which fail to end cleanly are detectable from this value.
    /// </summary>
    public bool IsEnding { get; set; }

    /// <summary>
    /// Copies the session data of the given FTangoSession through binary serialization
    /// </summary>
    /// <param name="session"></param>
    /// <returns></returns>
    public static TangoSessionDocument FromTangoSession(FTangoSession session) {
      // Only fields that FTangoSession.BinWrite writes are carried over, so the batch fields start
      // at their defaults and the machine ID is not copied. Converting back likewise drops
      // LastSuccessfulBatchId and IsEnding.
      byte[] data = FBinWriter.SerializeToBytes((IBinReadWrite)session);
      return FBinReader.Deserialize<TangoSessionDocument>(data);
    }

    public FTangoSession ToTangoSession() {
      byte[] data = FBinWriter.SerializeToBytes((IBinReadWrite)this);
      return FBinReader.Deserialize<FTangoSession>(data);
    }
  }
}
