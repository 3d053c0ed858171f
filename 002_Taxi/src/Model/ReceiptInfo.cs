/*
 * Parses a line-based server reply into bindable receipt fields and holds the user's choices on
 * it: a tip picked from three computed amounts, a star rating mapped to a score, and feedback
 * options. The constructor fills the fields from the reply, then builds tip amounts only if the
 * price parses. Setters skip equal values, so change notifications fire only on real changes.
 * SelectTip and SelectRating turn UI choices into the stored values.
 */
namespace Taxi.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;
    using Xamarin.Forms;

    public class ReceiptInfo : BindableObject
    {
        /// <summary>
        /// Scores stored for one, two and three stars; any other star count stores DEFAULT_RATING,
        /// which is also the starting value.
        /// </summary>
        public const int DEFAULT_RATING = -1;
        public const int ONE_STAR_RATING = 1;
        public const int TWO_STAR_RATING = 4;
        public const int THREE_STAR_RATING = 5;

        /// <summary>
        /// Each bindable property is two-way, so bound views can write back; the string ones
        /// default to "0" or empty and IsNotPaid to false.
        /// </summary>
        public static readonly BindableProperty WaitTimeProperty =
            BindableProperty.Create(
                nameof(WaitTime), 
                typeof(string), 
                typeof(ReceiptInfo), 
                "0",
                BindingMode.TwoWay);

        public static readonly BindableProperty DistanceProperty =
            BindableProperty.Create(
                nameof(Distance), 
                typeof(string), 
                typeof(ReceiptInfo),
                "0",
                BindingMode.TwoWay);

        public static readonly BindableProperty PriceProperty =
            BindableProperty.Create(
                nameof(Price), 
                typeof(string), 
                typeof(ReceiptInfo), 
                "0",
                BindingMode.TwoWay);

        public static readonly BindableProperty IsNotPaidProperty =
            BindableProperty.Create(
                nameof(IsNotPaid), 
                typeof(bool), 
                typeof(ReceiptInfo), 
                false,
                BindingMode.TwoWay);

        public static readonly BindableProperty StartAddressProperty =
            BindableProperty.Create(
                nameof(StartAddress),
                typeof(string),
                typeof(ReceiptInfo),
                string.Empty,
                BindingMode.TwoWay);

        public static readonly BindableProperty EndAddressProperty =
            BindableProperty.Create(
                nameof(EndAddress),
                typeof(string),
                typeof(ReceiptInfo),
                string.Empty,
                BindingMode.TwoWay);

        private ReadOnlyCollection<int> _tips;
        /// <summary>
        /// Holds the chosen tip amount itself, not its index; 0 means no tip or an out-of-range
        /// pick.
        /// </summary>
        private int _selectedTip;
        private int _selectedRating = DEFAULT_RATING;
        /// <summary>
        /// Starts as an empty list so GetSelectedFeedbackOptions and ResetSelectedFeedbackOptions
        /// work before any options are set.
        /// </summary>
        private IList<FeedbackOptionModel> _feedbackOptions = new List<FeedbackOptionModel>();

        /// <summary>
        /// Expects at least six CRLF-separated lines in order: wait time, distance, price, a paid
        /// flag, start address, end address; fewer lines throw IndexOutOfRangeException, and extra
        /// lines are ignored here.
        /// </summary>
        public ReceiptInfo(string serverResponse)
        {
            // Splits only on "\r\n", so a reply using bare "\n" yields a single line and lines[1]
            // throws.
            string[] lines = serverResponse.Split(new[] { "\r\n" }, StringSplitOptions.None);
            WaitTime = lines[0];
            Distance = lines[1];
            Price = lines[2];
            // A "0" on the fourth line marks the receipt unpaid; any other text, such as "1",
            // means paid.
            IsNotPaid = lines[3] == "0";
            StartAddress = lines[4];
            EndAddress = lines[5];
            // Tips are built only when the price parses as a number, read with the server's '.'
            // decimals whatever the device culture; otherwise Tips stays null and SelectTip would
            // throw on Tips.Count.
            if (double.TryParse(Price, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double price))
            {
                InitTips(price);
            }
        }

        public string WaitTime
        {
            get { return (string)GetValue(WaitTimeProperty); }
            set
            {
                // Ordinal comparison returns early on an identical string, so neither SetValue nor
                // the notification runs; the other setters follow the same pattern.
                if (string.Equals(WaitTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(WaitTimeProperty, value);
                OnPropertyChanged();
            }
        }

        public string Distance
        {
            get { return (string)GetValue(DistanceProperty); }
            set
            {
                if (string.Equals(Distance, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(DistanceProperty, value);
                OnPropertyChanged();
            }
        }

        public string Price
        {
            get { return (string)GetValue(PriceProperty); }
            set
            {
                if (string.Equals(Price, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(PriceProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsNotPaid
        {
            get { return (bool)GetValue(IsNotPaidProperty); }
            set
            {
                if (IsNotPaid == value)
                {
                    return;
                }

                SetValue(IsNotPaidProperty, value);
                OnPropertyChanged();
            }
        }

        public string StartAddress
        {
            get { return (string)GetValue(StartAddressProperty); }
            set
            {
                if (string.Equals(StartAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(StartAddressProperty, value);
                OnPropertyChanged();
            }
        }

        public string EndAddress
        {
            get { return (string)GetValue(EndAddressProperty); }
            set
            {
                if (string.Equals(EndAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(EndAddressProperty, value);
                OnPropertyChanged();
            }
        }

        public ReadOnlyCollection<int> Tips 
        {
            get => _tips;
            // Only InitTips assigns Tips, and Equals here compares references, so each new
            // collection raises a notification.
            private set
            {
                if (Equals(_tips, value))
                {
                    return;
                }
                
                _tips = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Holds the score from SelectRating, not the star count; it can also be set directly with
        /// any int.
        /// </summary>
        public int SelectedRating 
        {
            get => _selectedRating;
            set
            {
                if (_selectedRating == value)
                {
                    return;
                }
                
                _selectedRating = value;
                OnPropertyChanged();
            }
        }

        public int SelectedTip 
        {
            get => _selectedTip;
            set
            {
                if (_selectedTip == value)
                {
                    return;
                }
                
                _selectedTip = value;
                OnPropertyChanged();
            }
        }

        public IList<FeedbackOptionModel> FeedbackOptions 
        {
            get => _feedbackOptions;
            private set
            {
                if (Equals(_feedbackOptions, value))
                {
                    return;
                }
                
                _feedbackOptions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns a new list of the options whose IsSelected is true; empty when none are
        /// selected.
        /// </summary>
        public IList<FeedbackOptionModel> GetSelectedFeedbackOptions()
        {
            return FeedbackOptions.Where(option => option.IsSelected).ToList();
        }
        
        public void ResetSelectedFeedbackOptions()
        {
            // ToList copies the list so List.ForEach is available; the copy holds the same option
            // objects, so clearing IsSelected on them affects FeedbackOptions.
            FeedbackOptions.ToList().ForEach(fo => fo.IsSelected = false);
        }

        /// <summary>
        /// Maps star counts to scores, for example 2 stars stores 4 while 0 or 5 stars store -1.
        /// </summary>
        public void SelectRating(int starsAmount)
        {
            switch (starsAmount)
            {
                case 1:
                    SelectedRating = ONE_STAR_RATING;
                    break;
                case 2:
                    SelectedRating = TWO_STAR_RATING;
                    break;
                case 3:
                    SelectedRating = THREE_STAR_RATING;
                    break;
                default:
                    SelectedRating = DEFAULT_RATING;
                    break;
            }
        }

        /// <summary>
        /// Copies the tip amount at the index into SelectedTip; with Tips 7, 15, 35, index 1 stores
        /// 15 and index 3 or -1 stores 0.
        /// </summary>
        public void SelectTip(int index)
        {
            if ((index >= 0) && (index < Tips.Count))
            {
                SelectedTip = Tips[index];
            }
            else
            {
                SelectedTip = 0;
            }
        }

        public void SetFeedbackOptions([NotNull] IList<FeedbackOptionModel> feedbackOptions)
        {
            // A null or empty list is ignored and the current options stay in place.
            if ((feedbackOptions != null) && feedbackOptions.Any())
            {
                FeedbackOptions = feedbackOptions;
            }
        }

        /// <summary>
        /// Computes three tips as 7, 15 and 35 percent of the price, rounded to whole units with
        /// halves away from zero; for a price of 250, 17.5 becomes 18, 37.5 becomes 38 and 87.5
        /// becomes 88.
        /// </summary>
        private void InitTips(double price)
        {
            int tipOptionsCount = 3;
            double[] tipOptionsFactors = { 0.07, 0.15, 0.35 };

            var tips = new List<int>();
            for (int i = 0; i < tipOptionsCount; i++)
            {
                tips.Add((int)Math.Round(price * tipOptionsFactors[i], MidpointRounding.AwayFromZero));
            }

            // For non-negative prices the amounts are already ascending; sorting keeps them
            // ascending when the price is negative, so -100 gives -35, -15, -7.
            tips.Sort();
            Tips = new ReadOnlyCollection<int>(tips);
        }
    }
}
