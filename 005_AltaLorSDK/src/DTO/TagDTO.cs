/*
 * Plain carrier for a tag's identifier, text and colour.
 */
#nullable disable
using System;
using AltaLor.SDK.Models;

namespace AltaLor.SDK.DTO
{
    public class TagDTO
    {
        public Guid TagID { get; set; }
        public string? Tag { get; set; }
        public string? Color { get; set; }
    }

}
