/*
 * Holds a tenant and a LazyList of purchased videos, which starts empty. LastInitializedDateTime
 * stays null until assigned.
 */
using System;
using AndroidX.Lifecycle;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.ViewModels.Main;

public class VideoPurchasesViewModel(SavedStateHandle savedStateHandle) : BaseViewModel(savedStateHandle)
{
    public LazyList<Video> VideoPurchases { get; set; } = [];

    public DateTime? LastInitializedDateTime { get; set; }

    public Tenant Tenant { get; set; }
}
