using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Taxi.DataAccess;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Networking;
using Taxi.Resx;
using Taxi.Utilities;
using Xamarin.Forms;

namespace Taxi.ViewModels
{
    /// <summary>
    /// The service feedback form: a comment and photos from the gallery, sent to the service.
    /// </summary>
    public class LeaveFeedbackViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly bool _isForCurrentOrder;
        private readonly TaxiClient _taxiClient;
        private readonly UserDataManager _dataManager;
        private readonly IMessenger _messenger;

        public LeaveFeedbackViewModel(bool isForCurrentOrder, TaxiClient taxiClient = null,
            UserDataManager dataManager = null, IMessenger messenger = null)
        {
            _isForCurrentOrder = isForCurrentOrder;
            _taxiClient = taxiClient ?? Core.Singletone<TaxiClient>.Instance;
            _dataManager = dataManager ?? Core.Singletone<UserDataManager>.Instance;
            _messenger = messenger ?? new FormsMessenger();

            AddImageCommand = new Command(OnAddImage);
            RemoveImageCommand = new Command<FeedbackImage>(image => Images.Remove(image));
            SendFeedbackCommand = new Command(OnSendFeedback);
            Images.CollectionChanged += (sender, args) =>
            {
                IsImagesPreviewVisible = Images.Count > 0;
                ImagesListHeight = Images.Count * 40;
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Comment { get; set; }

        public ObservableCollection<FeedbackImage> Images { get; } = new ObservableCollection<FeedbackImage>();

        public bool IsImagesPreviewVisible { get; private set; }

        public double ImagesListHeight { get; private set; }

        public bool IsLoading { get; private set; }

        public bool ShowSuccessDialog { get; private set; }

        public ICommand AddImageCommand { get; }

        public ICommand RemoveImageCommand { get; }

        public ICommand SendFeedbackCommand { get; }

        private async void OnAddImage()
        {
            if (!await EasyPermissions.Instance.CheckAndRequestPermission<PhotosPermission>(
                    Permission.Photos, AppResources.NoPickPhotoPermissions, AppResources.NoPickPhotoPermissions))
            {
                return;
            }

            var file = await CrossMedia.Current.PickPhotoAsync();
            if (file != null)
            {
                Images.Add(new FeedbackImage(file));
            }
        }

        private async void OnSendFeedback()
        {
            if (IsLoading || string.IsNullOrWhiteSpace(Comment))
            {
                return;
            }

            IsLoading = true;
            try
            {
                await _taxiClient.SendServiceFeedback(_dataManager.Cookie, Comment, _isForCurrentOrder,
                    Images.Select(image => image.File).ToList());
                ShowSuccessDialog = true;
                _messenger.Send(new FeedbackSentMessage());
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await EasyDialog.ShowWarningDialog(AppResources.RequestError, AppResources.DialogOk);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void Dispose()
        {
            foreach (var image in Images)
            {
                image.File.Dispose();
            }
        }
    }

    /// <summary>
    /// A picked photo as the feedback form lists it.
    /// </summary>
    public class FeedbackImage
    {
        public FeedbackImage(MediaFile file)
        {
            File = file;
            Name = Path.GetFileName(file.Path);
            Source = ImageSource.FromFile(file.Path);
        }

        public MediaFile File { get; }

        public string Name { get; }

        public ImageSource Source { get; }
    }
}
