using System;
using System.Threading;
using TangoMeta;

/// <summary>Where a command runs. A master-only command runs on the server alone; a predicted one runs on both.</summary>
public enum ExecutionStrategy
{
	LocalOnly,
	ServerOnly,
	PredictedAndServer,
	MasterOnly = ServerOnly,
	Predicted = PredictedAndServer,
}

public enum AwardProvider { Unknown, NoAwards, RewardCard, InGameStore, Crafting, Pack }

public enum AwardSource { RewardCard, GameCode, StorePurchase, Crafting, Quest, GameResult, Pack, DuelChest }

public enum AwardCurrencyType { Gems, Gold }

public enum MetaResultSource { Local, Server }

/// <summary>A cheat or development command, refused unless the server allows restricted commands.</summary>
public interface IMetaCommandRestricted
{
}

/// <summary>A command whose outcome is rolled from a seed it carries, so both ends roll alike.</summary>
public interface IMetaCommandSeedProvider
{
	int GetSeed();
}

public delegate void MetaCommandCallback(FMetaCommand command, FMetaCommandResult result);

/// <summary>
/// One action on a player's profile. Execute validates and applies it through the meta manager's
/// profile and returns a result; the wire form is the time it was queued and then the command's own fields.
/// </summary>
public abstract class FMetaCommand : IBinReadWrite
{
	static long sNextTransactionID = DateTime.UtcNow.Ticks;

	FMetaManager mMetaManager;
	FAwardContext mAwardContext;
	MetaCommandCallback mCallback;
	bool mAllowPredictedCallback;
	bool mCallbackDone;

	/// <summary>The app time at which the command was queued.</summary>
	public DateTime UtcNow { get; set; }

	public virtual ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

	protected virtual AwardProvider GetAwardProvider() { return AwardProvider.Unknown; }

	public virtual bool RequireAckedResponse() { return true; }

	public virtual bool IgnoresConcernLevel() { return false; }

	protected abstract FMetaCommandResult ExecuteInternal();

	protected abstract bool ChildBinRead(FBinReader reader);

	protected abstract void ChildBinWrite(FBinWriter writer);

	public void SetMetaManager(FMetaManager metaManager) { mMetaManager = metaManager; }

	protected FMetaManager GetMetaManager() { return mMetaManager; }

	/// <summary>The award bookkeeping of this execution, made on first use.</summary>
	protected FAwardContext GetAwardContext()
	{
		if (mAwardContext == null)
			mAwardContext = new FAwardContext(() => (ulong)Interlocked.Increment(ref sNextTransactionID), this, GetAwardProvider());
		return mAwardContext;
	}

	public FMetaCommandResult Execute()
	{
		mAwardContext = null;
		return ExecuteInternal();
	}

	/// <summary>Remembers the callback; with allowPredictedCallback a successful predicted run answers it at once.</summary>
	public void OnExecute(MetaCommandCallback callback, bool allowPredictedCallback = true)
	{
		mCallback = callback;
		mAllowPredictedCallback = allowPredictedCallback;
		mCallbackDone = false;
	}

	/// <summary>
	/// Takes the local run's result. The callback gets it now when the command is not sent on (a failure or a local-only
	/// command) or when a predicted result may answer; otherwise PostExecute answers with the server's result.
	/// </summary>
	public void SetLocalResult(FMetaCommandResult result)
	{
		ExecutionStrategy strategy = GetExecutionStrategy();
		if (!result.WasSuccessful() || strategy == ExecutionStrategy.LocalOnly || (mAllowPredictedCallback && strategy == ExecutionStrategy.Predicted))
			Answer(result);
	}

	public void PostExecute(FMetaCommandResult result) { Answer(result); }

	void Answer(FMetaCommandResult result)
	{
		if (mCallbackDone)
			return;
		mCallbackDone = true;
		if (mCallback != null)
			mCallback(this, result);
	}

	protected FMetaCommandResult Result(FMetaCommandValidity validity, string format, params object[] args)
	{
		return new FMetaCommandResult(validity, args == null || args.Length == 0 ? format : string.Format(format, args));
	}

	protected FMetaCommandResult Success(FMetaCommandDelta delta)
	{
		return new FMetaCommandResult(FMetaCommandValidity.Success, (string)null) { PlayerDelta = delta };
	}

	public bool BinRead(FBinReader reader)
	{
		UtcNow = reader.ReadDateTime();
		return ChildBinRead(reader);
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(UtcNow);
		ChildBinWrite(writer);
	}
}
