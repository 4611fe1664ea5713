/*
 * Declares an internal serializable class with no members, so its instances carry no data.
 */
using System;

namespace AltaLor.SDK.Models
{
    [Serializable]
    class SimplifiedLungModel
    {

    }
}
