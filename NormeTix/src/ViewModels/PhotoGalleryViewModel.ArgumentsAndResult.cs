/*
 * Holds what a photo gallery is given and what it gives back: the source table with its ids and
 * unique ids, a record to add photos to, the photos and flags; the result says whether anything
 * changed and carries the photo list.
 */
using System.Collections.Generic;
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.IO.Abstractions;

namespace NormeTix.ViewModels
{  
    public class PhotoGalleryArguments
    {
        public string SourceTable { get; set; }
        public List<int> SourceIds { get; set; }
        public List<string> SourceUniqueIds { get; set; }
        public List<int> ParentSourceIds { get; set; }
        public int? SourceTableIdToAddTo { get; set; }
        public string SourceTableUniqueIdToAddTo { get; set; }
        public List<Photo> Photos { get; set; }
        public bool LoadAndSaveToTemp { get; set; }
        /// <summary>
        /// Toolbar and AddButton are nullable, so leaving them null stays distinct from an explicit
        /// false.
        /// </summary>
        public bool? Toolbar { get; set; }
        public bool? AddButton { get; set; }
        public bool CanEditPhotos { get; set; }
        public bool CanCopyPhotos { get; set; }
    }

    public class PhotoGalleryResult
    {
        public bool Changed { get; set; }
        public List<Photo> Photos { get; set; }
    }
}
