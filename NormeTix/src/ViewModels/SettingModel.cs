/*
 * A plain holder for one settings row: a text label, a true/false value and a record id, with
 * internal setters so only code in the same assembly can change them.
 */
using System
.Collections.ObjectModel;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.Repository;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NormeTix.Models;
using Plugin.SecureStorage;
using MvvmCross;
using static NormeTix.Constants;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Auth;




namespace NormeTix.ViewModels;

public class SettingModel
{
    public string Text { get; internal set; }
    public bool Value { get; internal set; }
    public int RecordId { get; internal set; }
}
