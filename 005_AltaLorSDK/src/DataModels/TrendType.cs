/*
 * Three trend kinds; NONE is first, so it equals 0 and is the default value.
 */
namespace AltaLor.SDK.DataModels
{
    public enum TrendType
    {
        NONE, 
        LINEAR, 
        EXPONENTIAL
    }
}
