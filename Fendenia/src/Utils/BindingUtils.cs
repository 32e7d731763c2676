/*
 * Turns API product parts and their virtual bins into Prodotto_PartVM view models for binding.
 * Bins are indexed by id, and each part is matched to its bin. Each part detail is then matched to
 * its own bin and becomes a detail view model whose shape depends on the detail type. The two
 * callbacks are wrapped in Xamarin.Forms commands only where a bin has an info page or a detail
 * can be opened. A null callback leaves the matching command null. The local RlmDb is read once
 * per calendar detail to learn whether its bin is special.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fendenia.Api.Output;
using Fendenia.ViewModel;
using Xamarin.Forms;

namespace Fendenia.Utils
{
    public static class BindingUtils
    {
        public static List<Prodotto_PartVM> ConvertApiParts(List<ApiProductPartNew> parts, List<ApiVirtualBin> vBins, bool IsOpenInUI, Action<BinVM> OpenInfoModalView, Action<Prodotto_PartDetailsVM> OpenDetailsView)
        {
            List<Prodotto_PartVM> convertedParts = new List<Prodotto_PartVM>();

            // A null or empty parts or bin list yields an empty list, never null.
            if (parts != null && vBins != null && parts.Count > 0 && vBins.Count > 0)
            {
                // ToDictionary throws ArgumentException if two bins share an id, which aborts the
                // whole conversion.
                Dictionary<int, ApiVirtualBin> virtualBinDict = vBins.ToDictionary(b => b.id);

                foreach (var part in parts)
                {
                    // A part whose bin id is not among the given bins is dropped. The parts that
                    // remain keep their input order.
                    if (virtualBinDict.ContainsKey(part.vBinId))
                    {
                        var vBin = virtualBinDict[part.vBinId];

                        // IsOpenInUI is only true when the caller asks for it and the part
                        // actually has details to show.
                        Prodotto_PartVM partVM = new Prodotto_PartVM()
                        {
                            Desc = part.desc,
                            Category = part.category,
                            Material = part.material,
                            Bin = BinVM.BinVMFromApiBin(vBin),
                            Dettagli = new List<Prodotto_PartDetailsVM>(),
                            IsOpenInUI = IsOpenInUI && part.partDetails != null
                        };

                        // The part-level info command is only created for bins flagged with an
                        // info page. The command passes the BinVM it is executed with to the
                        // callback.
                        if (vBin.hasInfoPage && OpenInfoModalView != null)
                        {
                            partVM.InfoCommand = new Command<BinVM>(OpenInfoModalView);
                        }

                        if (part.partDetails != null)
                        {

                            foreach (var detail in part.partDetails)
                            {
                                if (virtualBinDict.ContainsKey(detail.vBinId))
                                {
                                    var dVBin = virtualBinDict[detail.vBinId];
                                    var dBinVM = BinVM.BinVMFromApiBin(dVBin);
                                    uint color = (uint)dVBin.color;

                                    Prodotto_PartDetailsVM dVM = null;

                                    // The raw detail type is cast without range checking. An
                                    // unknown number matches no case, leaves dVM null, and the
                                    // detail is skipped below.
                                    PartDetailsType dType = (PartDetailsType)detail.type;

                                    switch (dType)
                                    {
                                        case PartDetailsType.CALENDAR:

                                            // ParseDay expects nextEventDate as yyyy-MM-dd and
                                            // throws on any other form or on null, and that
                                            // exception escapes this method. A blank start time
                                            // falls back to 08:00, so a date with no time becomes
                                            // that day at 08:00 local.
                                            DateTimeOffset  sDate = CalendarDateUtils.ParseTime(
                                                                        CalendarDateUtils.ParseDay(detail.nextEventDate),
                                                                        detail.nextEventStartTime,
                                                                        "08:00");
                                            dVM = new Prodotto_PartDetailsVM()
                                            {
                                                Type = PartDetailsType.CALENDAR,
                                                Bin = dBinVM,
                                                ColorUint = color,
                                                Title = dVBin.desc,
                                                Icon = dVBin.icon
                                            };

                                            bool isSpecial = false;
                                            // The special flag comes from the locally stored bin
                                            // with the same id. When none is stored, the bin
                                            // counts as not special.
                                            Models.Db.RlmBin binSpeciale = Models.Db.RlmDb.getInstance().Find<Models.Db.RlmBin>(dBinVM.BinId);

                                            if(binSpeciale != null) {
                                                isSpecial = binSpeciale.isSpecial;
                                            }

                                            // Special bins show only the date and time in the
                                            // current culture's full-date, short-time pattern
                                            // ("f"). Other bins get the notif_calendar_start_2
                                            // text in front.
                                            if(isSpecial) {
                                                dVM.Desc = sDate.ToLocalTime().ToString("f");
                                            } else {
                                                dVM.Desc = Resx.AppResources.notif_calendar_start_2 + " " + sDate.ToLocalTime().ToString("f");
                                            }
                                            


                                            // Calendar details get a details command but, unlike
                                            // the POI and OTHER cases, never an info command.
                                            if (OpenDetailsView != null)
                                            {
                                                dVM.DetailsCommand = new Command<Prodotto_PartDetailsVM>(OpenDetailsView);
                                            }

                                            break;

                                        case PartDetailsType.POI:
                                        case PartDetailsType.CIRCULAR_ECONOMY:

                                            dVM = new Prodotto_PartDetailsVM()
                                            {
                                                Type = dType,
                                                Bin = dBinVM,
                                                ColorUint = color,
                                                Desc = Resx.AppResources.PuntiMappa,
                                                Title = dVBin.desc,
                                                Icon = dVBin.icon
                                            };

                                            // Map filter ids go into a HashSet, so duplicates
                                            // collapse: [3, 3, 7] becomes {3, 7}. With no filter
                                            // ids, MapFilter is left unset.
                                            if (detail.mapFilter != null && detail.mapFilter.Count() > 0)
                                            {
                                                dVM.MapFilter = new HashSet<int>();
                                                foreach (var mFilter in detail.mapFilter) {
                                                    dVM.MapFilter.Add(mFilter);    
                                                }
                                            }

                                            if (OpenDetailsView != null)
                                            {
                                                dVM.DetailsCommand = new Command<Prodotto_PartDetailsVM>(OpenDetailsView);
                                            }

                                            if (dVBin.hasInfoPage && OpenInfoModalView != null)
                                            {
                                                dVM.InfoCommand = new Command<BinVM>(OpenInfoModalView);
                                            }
                                            break;

                                        // OTHER details have no description and no details
                                        // command, so only the info command, when present, can act
                                        // on them.
                                        case PartDetailsType.OTHER:

                                            dVM = new Prodotto_PartDetailsVM()
                                            {
                                                Type = PartDetailsType.OTHER,
                                                Bin = dBinVM,
                                                ColorUint = color,
                                                Desc = null,
                                                Title = dVBin.desc,
                                                Icon = dVBin.icon,
                                                DetailsCommand = null
                                            };

                                            if (dVBin.hasInfoPage && OpenInfoModalView != null)
                                            {
                                                dVM.InfoCommand = new Command<BinVM>(OpenInfoModalView);
                                            }

                                            break;
                                    }

                                    // Only details built by one of the cases are added. The part
                                    // itself is added even if none of its details survive.
                                    if (dVM != null)
                                    {
                                        partVM.Dettagli.Add(dVM);
                                    }
                                }
                            }
                        }

                        convertedParts.Add(partVM);
                    }
                }
            }

            return convertedParts;
        }
    }
}
