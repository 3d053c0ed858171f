/*
 * Holds the options for a taxi order and the user's preferences as properties that raise
 * PropertyChanged only when the assigned value differs from the current one. Trip options live in
 * private fields. Preferences such as driver language, radio station, notification type and the
 * remembered car type are read from and written to a UserDataManager, either passed to the
 * constructor or taken from the shared singleton. UpdateCoordinates and UpdateFinishCoordinates
 * feed positions in. Query turns the whole state into a string of ampersand-prefixed parameters,
 * CalculatePriceQuery builds a shorter one for pricing, and ResetTripSettings clears the
 * field-backed trip options.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Plugin.Geolocator.Abstractions;
using Taxi.DataAccess;
using Taxi.Extension;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.Model.ServerModel;

namespace Taxi
{
    public class SettingsManager : INotifyPropertyChanged
    {
        /// <summary>
        /// coor, coox and cooy hold the start point as Query sends it: coox and cooy are the
        /// corrected latitude and longitude, and coor is the accuracy already formatted as a
        /// string.
        /// </summary>
        private string coor;
        private double coox;
        private double cooy;
        private string currentAddress;
        private Position currentPosition;
        private bool autoDetectCity;
        private string promoCode;
        private static SettingsManager _instance;
        /// <summary>
        /// Backing store for the properties whose getters and setters forward to it instead of to a
        /// field of this class.
        /// </summary>
        private UserDataManager _userDataManager;
        /// <summary>
        /// The car type chosen for the current trip only; while it is null, SelectedCarType falls
        /// back to the type remembered in UserDataManager.
        /// </summary>
        private CarType _selectedCarType;
        private int carAmount;
        private bool animal;
        private TimeSpan _carTime;
        private bool ac;
        private bool timeSelected;
        private bool nearCity;
        private bool freeTrunk;
        private bool clientMovedMap;
        private Position finishPosition;

        public string CurrentAddress
        {
            get
            {
                return currentAddress;
            }
            set
            {
                // The comparison is ordinal, so strings that differ only in case still count as a
                // change and raise PropertyChanged.
                if (string.Equals(currentAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentAddress = value;

                OnPropertyChanged("CurrentAddress");
            }
        }

        /// <summary>
        /// Set only through UpdateCoordinates, so the value has already passed through
        /// ValidateCoordinateForArtifact.
        /// </summary>
        [Obsolete]
        public double Coox
        {
            get
            {
                return coox;
            }
            private set
            {
                if (coox == value)
                {
                    return;
                }

                coox = value;

                OnPropertyChanged("Coox");
            }
        }

        [Obsolete]
        public double Cooy
        {
            get
            {
                return cooy;
            }
            private set
            {
                if (cooy == value)
                {
                    return;
                }

                cooy = value;

                OnPropertyChanged("Cooy");
            }
        }

        [Obsolete]
        public string Coor
        {
            get
            {
                return coor;
            }
            private set
            {
                if (string.Equals(coor, value, StringComparison.Ordinal))
                {
                    return;
                }

                coor = value;

                OnPropertyChanged("Coor");
            }
        }

        public Position CurrentPosition
        {
            get
            {
                return currentPosition;
            }
            set
            {
                // object.Equals is used, so assigning null over null is no change; for two
                // instances the result depends on Position's own Equals.
                if (Equals(currentPosition, value))
                {
                    return;
                }

                currentPosition = value;

                OnPropertyChanged("CurrentPosition");
            }
        }

        /// <summary>
        /// When non-null, Query adds finx and finy from this position; null leaves the destination
        /// out of the query.
        /// </summary>
        public Position FinishPosition
        {
            get => finishPosition;

            set
            {
                if (Equals(finishPosition, value))
                {
                    return;
                }

                finishPosition = value;

                OnPropertyChanged("FinishPosition");
            }
        }

        public bool AutoDetectCity
        {
            get
            {
                return autoDetectCity;
            }
            set
            {
                if (autoDetectCity == value)
                {
                    return;
                }

                autoDetectCity = value;

                OnPropertyChanged("AutoDetectCity");
            }
        }

        public string PromoCode
        {
            get
            {
                return promoCode;
            }
            set
            {
                if (string.Equals(promoCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                promoCode = value;

                OnPropertyChanged("PromoCode");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsManager(UserDataManager userDataManager = null)
        {
            // Assigned through the property, but the event can have no subscribers yet, so in
            // effect only the field changes from its default of false.
            AutoDetectCity = true;
            // When no manager is passed, the shared Singletone<UserDataManager> instance is used,
            // so every manager built this way reads and writes the same preferences.
            this._userDataManager = userDataManager ?? Core.Singletone<UserDataManager>.Instance;
        }

        /// <summary>
        /// Created on first read without locking, always with the shared UserDataManager.
        /// LanguageCode and Query read this Instance rather than this object, so a separately
        /// constructed manager mixes its own values with the singleton's.
        /// </summary>
        public static SettingsManager Instance => _instance ?? (_instance = new SettingsManager());

        public CarType SelectedCarType
        {
            // The remembered type shows through whenever no trip-specific type is set, for example
            // right after ResetTripSettings assigns null.
            get { return _selectedCarType ?? (SelectedCarTypeInternal); }
            set
            {
                if (Equals(_selectedCarType, value)) return;

                _selectedCarType = value;
                OnPropertyChanged(nameof(SelectedCarType));

                // Only types marked Rememberable are copied into UserDataManager; a null or
                // non-rememberable choice applies to this trip alone, and the remembered type is
                // kept.
                if (value?.Rememberable == true)
                {
                    SelectedCarTypeInternal = value;
                }
            }
        }


        /// <summary>
        /// Reads and writes UserDataManager directly. It also raises SelectedCarType because the
        /// public getter shows this value whenever no trip-specific type is set.
        /// </summary>
        private CarType SelectedCarTypeInternal
        {
            get { return _userDataManager.SelectedCarType; }
            set
            {
                if (Equals(SelectedCarTypeInternal, value)) return;

                _userDataManager.SelectedCarType = value;
                OnPropertyChanged(nameof(SelectedCarType));
                OnPropertyChanged(nameof(SelectedCarTypeInternal));
            }
        }

        public int CarAmount
        {
            get
            {
                return carAmount;
            }
            set
            {
                if (carAmount != value)
                {
                    carAmount = value;
                    OnPropertyChanged(nameof(CarAmount));
                }
            }
        }
        public bool Animal
        {
            get { return animal; }
            set
            {
                if (animal != value)
                {
                    animal = value;
                    OnPropertyChanged(nameof(Animal));
                }
            }
        }

        public TimeSpan CarTime
        {
            get { return _carTime; }
            set
            {
                if (TimeSpan.Equals(_carTime, value)) return;
                _carTime = value;
                OnPropertyChanged(nameof(CarTime));
            }
        }

        /// <summary>
        /// The null-conditional call makes this a no-op while nothing is subscribed; handlers run
        /// on the thread that assigned the property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool AC
        {
            get { return ac; }
            set
            {
                if (ac != value)
                {
                    ac = value;
                    OnPropertyChanged(nameof(AC));
                }
            }
        }

        public bool TimeSelected
        {
            get { return timeSelected; }
            set
            {
                if (timeSelected != value)
                {
                    timeSelected = value;
                    OnPropertyChanged(nameof(TimeSelected));
                }
            }
        }

        public string RadioStationId
        {
            get { return _userDataManager.SelectedRadioId; }
            set
            {
                if (string.Equals(RadioStationId, value, StringComparison.Ordinal)) return;
                _userDataManager.SelectedRadioId = value;
                OnPropertyChanged(nameof(RadioStationId));
            }

        }

        public bool NearCity
        {
            get { return nearCity; }
            set
            {
                if (nearCity != value)
                {
                    nearCity = value;
                    OnPropertyChanged(nameof(NearCity));
                }
            }
        }

        public bool FreeTrunk
        {
            get { return freeTrunk; }
            set
            {
                if (freeTrunk != value)
                {
                    freeTrunk = value;
                    OnPropertyChanged(nameof(FreeTrunk));
                }
            }
        }

        /// <summary>
        /// This property and the forwarding ones after it compare against the stored value before
        /// writing, so an equal assignment neither touches UserDataManager nor raises
        /// PropertyChanged.
        /// </summary>
        public bool DontSpeak
        {
            get { return _userDataManager.DontSpeak; }
            set
            {
                if (DontSpeak == value) return;
                _userDataManager.DontSpeak = value;
                OnPropertyChanged(nameof(DontSpeak));
            }
        }

        public bool DontCall
        {
            get { return _userDataManager.DontCall; }
            set
            {
                if (DontCall == value) return;
                _userDataManager.DontCall = value;
                OnPropertyChanged(nameof(DontCall));
            }
        }

        public bool ClientMovedMap
        {
            get { return clientMovedMap; }
            set
            {
                if (clientMovedMap != value)
                {
                    clientMovedMap = value;
                    OnPropertyChanged(nameof(ClientMovedMap));
                }
            }
        }

        public bool Belt
        {
            get { return _userDataManager.Belt; }
            set
            {
                if (Belt == value) return;
                _userDataManager.Belt = value;
                OnPropertyChanged(nameof(Belt));
            }
        }

        public bool EnglishDriver
        {
            get { return _userDataManager.EnglishDriver; }
            set
            {
                if (EnglishDriver == value) return;
                _userDataManager.EnglishDriver = value;
                OnPropertyChanged(nameof(EnglishDriver));
            }
        }

        public bool RussianDriver
        {
            get { return _userDataManager.RussianDriver; }
            set
            {
                if (RussianDriver == value) return;
                _userDataManager.RussianDriver = value;
                OnPropertyChanged(nameof(RussianDriver));
            }
        }

        public bool NoSms
        {
            get { return _userDataManager.NoSms; }
            set
            {
                if (NoSms == value) return;
                _userDataManager.NoSms = value;
                OnPropertyChanged(nameof(NoSms));
            }
        }

        public NotificationType NotificationType
        {
            get
            {
                var notificationType = (NotificationType) _userDataManager.NotificationType;

                // A stored NotSet is reported as Push, so neither callers nor Query ever get
                // NotSet from this getter.
                return notificationType == NotificationType.NotSet
                    ? NotificationType.Push
                    : notificationType;
            }
            set
            {
                // Compared with the stored value, since the getter reports a stored NotSet as Push.
                if ((NotificationType) _userDataManager.NotificationType == value) return;
                _userDataManager.NotificationType = (int) value;
                // NoSms is kept in step: it becomes true only when NotSet is assigned, and any
                // other type turns it off.
                _userDataManager.NoSms = value == NotificationType.NotSet;
                OnPropertyChanged(nameof(NotificationType));
            }
        }

        public bool Deaf
        {
            get { return _userDataManager.IsDeaf; }
            set
            {
                if (Deaf == value) return;
                _userDataManager.IsDeaf = value;
                OnPropertyChanged(nameof(Deaf));
            }
        }

        public Language Language
        {
            get
            {
                return _userDataManager.SelectedLanguage.FromString();
            }
            set
            {
                if (Language == value) return;
                _userDataManager.SelectedLanguage = value.ToString();
                // LanguageCode and Locale are both derived from Language, so their notifications
                // are raised together with Language's own.
                OnPropertyChanged(nameof(LanguageCode));
                OnPropertyChanged(nameof(Locale));
                OnPropertyChanged(nameof(Language));
            }
        }

        public string LanguageCode
        {
            get
            {
                // Keeps the part of the locale before the first hyphen in lower case; for example,
                // "ru-RU" gives "ru". It calls Locale() on the singleton's Language directly, so
                // the Unknown fallback in the Locale property does not apply here.
                return Instance.Language
                                .Locale()
                                .Split('-')
                                .First()
                                .ToLower();
            }
        }

        public bool CorporateTrip
        {
            get { return _userDataManager.CorporateTrip; }
            set
            {
                if (CorporateTrip == value) return;
                _userDataManager.CorporateTrip = value;
                OnPropertyChanged(nameof(CorporateTrip));
            }
        }

        public bool IsCorporateTripAwailable
        {
            get { return _userDataManager.IsCorporateTripAwailable; }
            set
            {
                if (IsCorporateTripAwailable == value) return;
                _userDataManager.IsCorporateTripAwailable = value;
                OnPropertyChanged(nameof(IsCorporateTripAwailable));
            }
        }

        public string Locale
        {
            get
            {
                // An Unknown language falls back to Constants.LocaleRuRu instead of calling
                // Locale() on it.
                if(Language == Language.Unknown)
                {
                    return Constants.LocaleRuRu;
                }

                return Language.Locale();
            }
        }

        /// <summary>
        /// Looks up the selected city's car type by its QueryParam. A bus request matches
        /// "needbus=1"; otherwise it matches "carclass=" followed by the deep link's class, so
        /// CarClass 2 matches "carclass=2".
        /// </summary>
        public void TrySetCarType(OrderDeepLink deepLink)
        {
            CarType type = null;

            if (deepLink.IsBusNeeded)
            {
                type = _userDataManager.SelectedCity.CarTypes.FirstOrDefault(carType => carType.QueryParam == "needbus=1");
            }
            else
            {
                type = _userDataManager.SelectedCity.CarTypes.FirstOrDefault(carType => carType.QueryParam == "carclass=" + deepLink.CarClass);
            }

            // With no match the current selection is left as it is. A match is assigned through
            // SelectedCarType, so a Rememberable type is also stored in UserDataManager.
            if (type != null)
            {
                SelectedCarType = type;
            }

        }

        /// <summary>
        /// Every parameter, including the first, begins with '&amp;', and the parameters are
        /// appended in a fixed order.
        /// </summary>
        public string Query()
        {
            var query = "";

            // A CarAmount of 0, the field's default before ResetTripSettings runs, is sent as one
            // car: 0 gives &carcount=1, while 3 gives &carcount=3.
            if (CarAmount == 0)
            {
                query += "&carcount=1";
            }
            else
            {
                query += $"&carcount={CarAmount}";
            }

            // Coox and Cooy were already corrected in UpdateCoordinates, so no correction is
            // applied to them here.
            var coox = CultureHelper.DoubleToString(Coox);

            if (!String.IsNullOrEmpty(coox))
            {
                query += "&coox=" + coox;
            }

            var cooy = CultureHelper.DoubleToString(Cooy);

            if (!String.IsNullOrEmpty(cooy))
            {
                query += "&cooy=" + cooy;
            }

            if (!String.IsNullOrEmpty(Coor))
            {
                query += "&coor=" + Coor;
            }

            // The finish point goes through the same coordinate correction and formatting as the
            // start point.
            if(FinishPosition != null)
            {
                query += $"&finx={CultureHelper.DoubleToString(ValidateCoordinateForArtifact(FinishPosition.Latitude))}";
                query += $"&finy={CultureHelper.DoubleToString(ValidateCoordinateForArtifact(FinishPosition.Longitude))}";
            }

            if (TimeSelected)
            {
                // Only the hours and minutes of the TimeSpan are sent, so 1:05 becomes 01:05 and a
                // value of 1 day 02:30 becomes 02:30. The value is read from Instance, not from
                // this object.
                query += "&cartime=" + string.Format("{0:hh\\:mm}", Instance.CarTime);
            }

            // Omitted when null or empty; ResetTripSettings sets it back to null.
            if (!String.IsNullOrEmpty(PromoCode))
            {
                query += "&promocode=" + PromoCode;
            }

            query += "&animal=" + (Animal ? "1" : "0");
            query += "&conditioner=" + (AC ? "1" : "0");
            query += "&freetrunk=" + (FreeTrunk ? "1" : "0");
            query += "&dontcall=" + (DontCall ? "1" : "0");
            query += "&dontspeak=" + (DontSpeak ? "1" : "0");
            query += "&clientmoved=" + (ClientMovedMap ? "1" : "0");
            query += "&english=" + (EnglishDriver ? "1" : "0");
            query += "&deaf=" + (Deaf ? "1" : "0");
            // The car type's QueryParam is appended as a complete key=value pair, for example
            // "carclass=2" or "needbus=1".
            if (!String.IsNullOrEmpty(SelectedCarType.QueryParam))
            {
                query += "&" + SelectedCarType.QueryParam;
            }
            query += "&nosms=" + (NoSms ? "1" : "0");
            query += "&seatbelt=" + (Belt ? "1" : "0");
            query += "&nearcity=" + (NearCity ? "1" : "0");
            // A null or empty station id is sent as -1.
            query += "&radio=" + (!string.IsNullOrEmpty(RadioStationId) ? RadioStationId : "-1");
            // The corporate flag is sent only when corporate trips are available, and then as 1 or
            // -1 rather than 0.
            if (IsCorporateTripAwailable)
            {
                query += "&korpchecked=" + (CorporateTrip ? "1" : "-1");
            }

            if (!NoSms)
            {
                // smstype is the numeric value of the NotificationType minus one, so an enum value
                // of 2 is sent as 1. Because the getter never returns NotSet, NotSet's own value
                // is never sent.
                query += $"&smstype={(int) NotificationType -1 }";
            }

            return query;
        }

        public string CalculatePriceQuery()
        {
            // Uses different names from Query for the same flags: cond and animals instead of
            // conditioner and animal.
            return "&" + SelectedCarType.QueryParam + "&cond=" + (AC ? "1" : "0") + "&animals=" + (Animal ? "1" : "0");
        }

        public void ResetTripSettings()
        {
            // Only the field-backed trip options are reset. CarTime, the coordinates,
            // CurrentAddress and every UserDataManager-backed preference are left as they are.
            // Setting SelectedCarType to null makes its getter fall back to the remembered type.
            CarAmount = 1;
            Animal = false;
            AC = false;
            TimeSelected = false;
            FreeTrunk = false;
            ClientMovedMap = false;
            PromoCode = null;
            NearCity = false;
            SelectedCarType = null;
        }

        public void UpdateCoordinates(Position position)
        {
            // The corrected start fields are updated before CurrentPosition, so a CurrentPosition
            // listener sees Coox, Cooy and Coor already updated.
            UpdateCoordinates(position.Latitude, position.Longitude, position.Accuracy);
            CurrentPosition = position;
        }

        public void UpdateFinishCoordinates(Position position)
        {
            // The position is stored uncorrected; Query applies ValidateCoordinateForArtifact when
            // it formats finx and finy.
            FinishPosition = position;
        }

        [Obsolete]
        public void UpdateCoordinates(double lat, double lng, double accuracy)
        {
            Coox = ValidateCoordinateForArtifact(lat);
            Cooy = ValidateCoordinateForArtifact(lng);
            Coor = CultureHelper.DoubleToString(accuracy);
        }

        double ValidateCoordinateForArtifact(double coordinate)
        {
            // Артефакт при получении координат из iOS
            if (coordinate > 100)
            {
                // Above 100, the formatted number loses a leading "11" or "1" and is parsed back.
                // If 155.3 formats as "155.3" it becomes 55.3, and 1137.6 becomes 37.6. A value
                // such as 250.1 matches neither prefix and is returned unchanged, as is any value
                // of 100 or less.
                var stringCoordinate = CultureHelper.DoubleToString(coordinate);

                if (stringCoordinate.StartsWith("11", StringComparison.Ordinal))
                {
                    return CultureHelper.StringToDouble(stringCoordinate.Substring(2));
                }
                else if (stringCoordinate.StartsWith("1", StringComparison.Ordinal))
                {
                    return CultureHelper.StringToDouble(stringCoordinate.Substring(1));
                }
            }
            return coordinate;
        }

        public bool IsCurrentPositionValid()
        {
            // The casts truncate toward zero, so any latitude or longitude strictly between -1 and
            // 1 makes the position invalid, as does a null position: a latitude of 0.7 fails while
            // 1.2 passes.
            return CurrentPosition != null && (int)CurrentPosition.Latitude != 0 && (int)CurrentPosition.Longitude != 0;
        }
    }
}
