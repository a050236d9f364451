/*
 * Provides float helpers that work on magnitudes but keep the sign of the first argument, plus
 * hypergeometric probabilities built from factorials. HypergeometricDistribution gives the chance
 * of exactly k hits when n items are drawn from N that hold K hits, computed as K! n! (N-K)!
 * (N-n)! over N! k! (K-k)! (n-k)! (N-K-n+k)!. CumulativeHypergeometricDistribution first narrows
 * the range of k, then sums that same term over it. Both call Factorial, which throws above 25, so
 * no factorial argument may exceed 25.
 */
using System;

public static class MathHelper
{
    /// <summary>
    /// Clamps |v| between |min| and |max| and puts back the sign of v, so ClampValue(-5, 1, 3)
    /// gives -3. Mathf.Sign returns 1 for 0, so ClampValue(0, 1, 3) gives 1.
    /// </summary>
    public static float ClampValue(float v, float min, float max)
    {
        float clampAbs = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.Abs(v),
                                                 UnityEngine.Mathf.Abs(min),
                                                 UnityEngine.Mathf.Abs(max));
        return UnityEngine.Mathf.Sign(v) * clampAbs;
    }

    /// <summary>
    /// Returns the larger magnitude with the sign of a. For example, MaxValue(-2, 5) gives -5.
    /// </summary>
    public static float MaxValue(float a, float b)
    {
        float maxAbs = UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(a),
                                             UnityEngine.Mathf.Abs(b));
        return UnityEngine.Mathf.Sign(a) * maxAbs;
    }

    /// <summary>
    /// Returns the smaller magnitude with the sign of a. For example, MinValue(3, -1) gives 1.
    /// </summary>
    public static float MinValue(float a, float b)
    {
        float minAbs = UnityEngine.Mathf.Min(UnityEngine.Mathf.Abs(a),
                                             UnityEngine.Mathf.Abs(b));
        return UnityEngine.Mathf.Sign(a) * minAbs;
    }

    public static float HypergeometricDistribution(int populationSize, int sampleSize, int numberOfOccurencesInPopulation, int numberOfOccurencesInSample)
    {
        // Impossible counts are logged and return 0 instead of throwing.
        if(numberOfOccurencesInSample > sampleSize)
        {
            UnityEngine.Debug.Log("Can't have more occurences than sample size");
            return 0f;
        }

        if(numberOfOccurencesInSample > numberOfOccurencesInPopulation)
        {
            UnityEngine.Debug.Log("Can't have more occurences in sample than population");
            return 0f;
        }

        double n_total = MathHelper.Factorial(numberOfOccurencesInPopulation);
        double N_total = MathHelper.Factorial(sampleSize);
        double M_total = MathHelper.Factorial(populationSize);
        double nMinN_total = MathHelper.Factorial(populationSize - numberOfOccurencesInPopulation);
        double MminN_total = MathHelper.Factorial(populationSize - sampleSize);

        // Worked example with N=10, n=3, K=4, k=2: this equals C(4,2) C(6,1) / C(10,3) = 6 * 6 /
        // 120, which is 0.3.
        double top = n_total*N_total*nMinN_total*MminN_total;

        double n = MathHelper.Factorial(numberOfOccurencesInSample);
        double nMinn = MathHelper.Factorial(numberOfOccurencesInPopulation - numberOfOccurencesInSample);
        double NminN = MathHelper.Factorial(sampleSize - numberOfOccurencesInSample);
        double MminN_nminn_NminN = MathHelper.Factorial(populationSize - numberOfOccurencesInPopulation - (sampleSize -  numberOfOccurencesInSample));

        double bottom = n*M_total*nMinn*MminN_nminn_NminN*NminN;

        return (float)(top / bottom);
    }

    public static float CumulativeHypergeometricDistribution(int populationSize, int sampleSize, int numberOfOccurencesInPopulation, int minNumberOfOccurencesInSample, int maxNumberOfOccurencesInSample)
    {
        // A maximum above the sample size returns 0 at once. A maximum above K, by contrast, is
        // lowered to K below and the sum goes on.
        if(maxNumberOfOccurencesInSample > sampleSize)
        {
            UnityEngine.Debug.Log("Can't have more occurences than sample size");
            return 0f;
        }

        if(maxNumberOfOccurencesInSample > numberOfOccurencesInPopulation)
        {
            UnityEngine.Debug.Log("Can't have more occurences in sample than population");
            maxNumberOfOccurencesInSample = numberOfOccurencesInPopulation;
        }

        // When K exceeds N - n, every draw holds at least K - (N - n) hits, and the lower bound is
        // raised to that if it is lower. For example, N=10, n=8, K=5 gives 3.
        int maxValueForMin = populationSize - sampleSize;
        if(numberOfOccurencesInPopulation > maxValueForMin)
        {
            minNumberOfOccurencesInSample = Math.Max(minNumberOfOccurencesInSample, numberOfOccurencesInPopulation - maxValueForMin);
        }

        // The numerator does not depend on k, so it is computed once, outside the loop.
        double n_total = MathHelper.Factorial(numberOfOccurencesInPopulation);
        double N_total = MathHelper.Factorial(sampleSize);
        double M_total = MathHelper.Factorial(populationSize);
        double nMinN_total = MathHelper.Factorial(populationSize - numberOfOccurencesInPopulation);
        double MminN_total = MathHelper.Factorial(populationSize - sampleSize);

        double top = n_total*N_total*nMinN_total*MminN_total;

        float totalProbability = 0f;
        // If the raised minimum ends up above the maximum, the loop does not run and 0 is
        // returned. Each term is cast to float before it is added.
        for(int numberOfOccurencesInSample = minNumberOfOccurencesInSample; numberOfOccurencesInSample <= maxNumberOfOccurencesInSample; numberOfOccurencesInSample++)
        {
            double n = MathHelper.Factorial(numberOfOccurencesInSample);
            double nMinn = MathHelper.Factorial(numberOfOccurencesInPopulation - numberOfOccurencesInSample);
            double NminN = MathHelper.Factorial(sampleSize - numberOfOccurencesInSample);
            double MminN_nminn_NminN = MathHelper.Factorial(populationSize - numberOfOccurencesInPopulation - (sampleSize -  numberOfOccurencesInSample));

            double bottom = n*M_total*nMinn*MminN_nminn_NminN*NminN;

            totalProbability += (float)(top / bottom);
        }

        return totalProbability;
    }

    /// <summary>
    ///  n! = 1 * 2 * ... * N-2 * N-1 * N.
    ///  Factorial can by calculated recursively as...
    ///  n! = n * (n - 1)!. This states that 5! = 5 * 4!,
    ///  or that 5! is 5 times 4!. 5 * 4! = 5 * 4 * 3!
    ///  5 * 4! is 5 * 4 * 3!, and so on...
    /// </summary>
    public static double Factorial(double n)
    {
        // Any argument above 25 throws, which caps populationSize at 25 for both distribution
        // methods.
        if (n > 25)
        {
            throw new Exception("n is > 20... will get an overflow? possibly? xD");
        }

        //The base case. Remember, 0! = 1, 1! = 1, 2! = 2,
        //and so on...
        if (n <= 1) {
            // A fractional n stops here once it drops to 1 or below. For example, 2.5 gives 2.5 *
            // 1.5 * 1, which is 3.75.
            return 1;
        }

        return n * MathHelper.Factorial(n - 1);
    }

    public static bool Approximately(float a, float b, float tolerance = 0.0001f)
    {
        // The comparison is strict, so a difference exactly equal to tolerance counts as not
        // equal.
        return UnityEngine.Mathf.Abs(a - b) < tolerance;
    }
}
