/*
 * Stores one JSON text payload under a Guid identifier.
 */
using System;

namespace AltaLor.SDK.Models
{
    public class DMMapData
    {
        public Guid ID { get; set; }
        public string JsonData { get; set; }
    }
}
