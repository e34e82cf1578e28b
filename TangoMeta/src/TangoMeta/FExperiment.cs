/*
 * Holds an experiment's named variants and picks one for a player. The first way is deterministic:
 * it hashes the device ID with the experiment name, so the same device always lands in the same
 * variant of the same experiment. The second way forces a variant when the player's build number
 * is below a variant's threshold. Variant order matters, because the weighted pick walks the list
 * from the start.
 */
using System;
using System.Collections.Generic;
using BXPCoreUtil;
using TangoMeta.CoreGlue;
using TangoRules;

namespace TangoMeta {
  /// <summary>
  /// Represents an experiment that can be coupled to players for analytics
  /// </summary>
  public class FExperiment {
    /// <summary>
    /// The name of the experiment.
    /// </summary>
    public string ExperimentName {
      get { return mExperimentName; }
    }

    protected string mExperimentName;
    /// <summary>
    /// A list of FExperimentVariant instances, each of these represent how an experiment will split users into variants.
    /// </summary>
    protected List<FExperimentVariant> mVariants;

    /// <summary>
    /// Constructor. Builds a blank experiment.
    /// </summary>
    /// <param name="name"></param>
    public FExperiment(string name) {
      mExperimentName = name;
      mVariants = new List<FExperimentVariant>();
    }

    /// <summary>
    /// Adds the given variant to the experiment.
    /// </summary>
    /// <param name="variant"></param>
    public void AddVariant(FExperimentVariant variant) {
      // If no variant is supplied, return
      if (variant == null) {
        return;
      }

      // If the experiment name of the variant does not match this experiment then return
      if (variant.ExperimentName != mExperimentName) {
        return;
      }

      // Clear out any old variant that matches the variant's name
      mVariants.RemoveAll(v => v.VariantName == variant.VariantName);
      mVariants.Add(variant);
    }

    public FExperimentVariant FindVariantByName(string variantName) {
      for(int i=0; i<mVariants.Count; i++) {
        if(mVariants[i].VariantName == variantName) {
          return mVariants[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the sum of all variant weights added to this experiment.
    /// </summary>
    /// <returns></returns>
    public uint GetTotalWeight() {
      uint totalWeight = 0;
      for (int i = 0; i < mVariants.Count; i++) {
        totalWeight += mVariants[i].VariantWeight;
      }
      return totalWeight;
    }

    /// <summary>
    /// Returns an experiment variant picked by weight, seeded from a hash of the device ID and experiment name
    /// </summary>
    /// <param name="deviceID"></param>
    /// <returns></returns>
    public FExperimentVariant GetWeightedRandomVariant(string deviceID) {
      uint totalWeight = GetTotalWeight();
      // Returns null when there are no variants or every weight is zero.
      if (totalWeight < 1) {
        return null;
      }

      // Hash the concatenated strings
      byte[] bytes = FCoreUtil.SHA1Hash(deviceID + ExperimentName);
      // Now sum the hash bytes as 32-bit integers
      int sum = 0;
      // The digest is consumed four bytes at a time, and the int additions wrap on overflow.
      for (int byteIndex = 0; byteIndex < bytes.Length; byteIndex+= sizeof(int)) {
        sum += FCoreUtil.ToInt32(bytes, byteIndex);
      }

      //always use a positive sum
      sum = System.Math.Abs(sum);

      // Seed a generator with the sum so the same device always gets the same variant for this experiment
      FRandom rng = new FRandom(sum);
      // Calculate the random value based on the total weight.
      uint randomValue = rng.RangeUInt(1, totalWeight);

      // Now start comparing the random value to the weight values
      uint tempRandomValue = randomValue;
      // Zero-weight variants are skipped, and the draw is reduced by each weight it passes. For
      // example, with weights 0, 30, 70 and a draw of 45: the first is skipped, 30 is less than 45
      // so the draw drops to 15, and 70 is at least 15, so the third variant is returned.
      for (int i = 0; i < mVariants.Count; i++) {
        if(mVariants[i].VariantWeight == 0) {
          continue;
        }
        else if(mVariants[i].VariantWeight >= tempRandomValue) {
          return mVariants[i];
        }
        else {
          tempRandomValue -= mVariants[i].VariantWeight;
        }
      }
      return null;
    }

    /// <summary>
    /// Experiments can force variants specifically to match build numbers.
    /// 
    /// This function tries to find the entry with the highest ForceIfMinBuildNumberBelow 
    /// that is higher than the player's build number. If it finds that, it returns
    /// that variant.
    /// 
    /// If no build number is supplied by the player then this returns null.
    /// </summary>
    /// <param name="playerMetaMinBuildNumber"></param>
    /// <returns></returns>
    public FExperimentVariant GetForcedVariantForBuildNumber(int playerMetaMinBuildNumber) {
      // Zero or a negative number means the player supplied no build number.
      if (playerMetaMinBuildNumber <= 0) {
        //no build number supplied by the player
        return null;
      }

      int maxForcedMinBuildNumberFound = 0;
      FExperimentVariant foundVariant = null;

      for (int i = 0; i < mVariants.Count; ++i) {
        FExperimentVariant cur = mVariants[i];
        // Keeps the variant with the highest threshold that is strictly above the player's build.
        // With thresholds 100 and 200, a player on 150 gets the 200 variant, and a player on 50
        // also gets 200. When two thresholds are equal, the earlier variant wins.
        if (cur.ForceIfMinBuildNumberBelow > 0
          && cur.ForceIfMinBuildNumberBelow > maxForcedMinBuildNumberFound
          && playerMetaMinBuildNumber < cur.ForceIfMinBuildNumberBelow
          ) {
          maxForcedMinBuildNumberFound = cur.ForceIfMinBuildNumberBelow;
          foundVariant = cur;
        }
      }

      return foundVariant;
    }
  }
}
