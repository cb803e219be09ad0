/*
 * Shows a rate-the-app dialog with a star bar and routes the answer: five stars open the store
 * page, and fewer stars offer a feedback email. Review and RequestReview both post PopUpReview to
 * the main thread, and only RequestReview adds a don't-ask-again choice. The dialog, its rating
 * bar and its context are kept in fields. This lets the button handlers, which run after
 * PopUpReview returns, read the chosen rating and close the dialog.
 */
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using AndroidX.Core.Content;
using Zalnevan.Core.Helpers;
using Zalnevan.Droid.Helpers;
using Microsoft.Maui.ApplicationModel;

namespace Zalnevan.Droid.Services
{
    class StoreReviewService : Core.Interfaces.IStoreReviewService
    {
        /// <summary>
        /// Set by GetRatingBar each time a dialog is built and read by that dialog's button
        /// handlers when they are clicked.
        /// </summary>
        RatingBar rateBar;
        Android.App.AlertDialog dialog;
        Android.Content.Context mContext = null;

        public void Review()
        {
            Core.App.NavigationService.RunOnMainThread(() =>
            {
                PopUpReview(false);
            });
        }

        public void RequestReview()
        {
            Core.App.NavigationService.RunOnMainThread(() =>
            {
                PopUpReview(true);
            });
        }

        /// <summary>
        /// way is true for RequestReview; it enables the don't-ask option in whichever button
        /// layout is chosen.
        /// </summary>
        void PopUpReview(bool way)
        {
            mContext = Zalnevan.AppInstance.CurrentActivity;
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(mContext);
            
            var titleText = Core.TranslationManager.Translate("ratting.title").Replace("{{appname}}", "Zalnevan");
            // For Catalan, when StartsWithVocal is false for the app name, the elided form is
            // undone; e.g. a title reading d'Zalnevan becomes de Zalnevan.
            if(Core.TranslationManager.CurrentLanguageCatala() && !Core.StringExtension.StartsWithVocal("Zalnevan"))
            {
                titleText = titleText.Replace("d'", "de ");
            }
            alert.SetTitle(titleText);

            alert.SetMessage(Core.TranslationManager.Translate("ratting.text").Replace("{{appname}}", "Zalnevan"));  

            Android.Views.View ratingRangeView = GetRatingBar();
            // With way true and IsLollipop false, the buttons come from a custom layout placed
            // under the stars; otherwise the dialog's own buttons are used. The single & evaluates
            // both operands.
            if(!ZalnevanUtils.IsLollipop() & way)
            {
                LinearLayout ratingLayout = new LinearLayout(mContext);
                ratingLayout.Orientation = Orientation.Vertical;
                ratingLayout.AddView(ratingRangeView);
                Android.Views.View manualButtonsView = GetManualButtons();
                ratingLayout.AddView(manualButtonsView);
                alert.SetView(ratingLayout);
            }
            else
            {
                alert.SetView(ratingRangeView);

                // Positive Button
                alert.SetPositiveButton(Core.TranslationManager.Translate("ratting.rate"), (senderAlert, args) => {
                    // Here a rating below 5 only opens the feedback prompt, whose buttons then
                    // record the don't-ask choice; 5 stars record it at once and open the store
                    // page. E.g. 4 stars goes to feedback.
                    if (rateBar.Rating < 5)
                    {
                        SendEmail();
                    }
                    else
                    {
                        Core.Helpers.StoredValuesHelper.DontAskMoreReviews();
                        Core.App.OpenBrowser.OpenStorePage();
                    }
                });

                if(way)
                {
                    // Neutral Button
                    alert.SetNeutralButton(Core.TranslationManager.Translate("ratting.dontask"), (senderAlert, args) => {
                        StoredValuesHelper.DontAskMoreReviews();
                    });
                }

                // Negative Button
                alert.SetNegativeButton(Core.TranslationManager.Translate("cancel"), (senderAlert, args) => {
                    //Do nothing
                });
            }
            
            dialog = alert.Create();
            dialog.Show();
        }

        Android.Views.View GetRatingBar()
        {
            // Inflated through the application context with no parent; the bar is stored in
            // rateBar for the click handlers.
            Android.Views.View ratingRangeView = ((Android.Views.LayoutInflater)Android.App.Application.Context.GetSystemService(Android.App.Application.LayoutInflaterService)).Inflate(Resource.Layout.item_dialog_rating, null);
            rateBar = ratingRangeView.FindViewById<RatingBar>(Resource.Id.ratingBar);

            // Rating bar colors
            LayerDrawable stars = (LayerDrawable)rateBar.ProgressDrawable;
            // The bar's progress drawable is a layer list: layers 2 and 1 (progress and secondary
            // progress) take the main colour, and layer 0, the empty stars, takes dark grey.
            stars.GetDrawable(2).SetColorFilter(CustomColors.MainColor, Android.Graphics.PorterDuff.Mode.SrcAtop);
            stars.GetDrawable(1).SetColorFilter(CustomColors.MainColor, Android.Graphics.PorterDuff.Mode.SrcAtop);
            stars.GetDrawable(0).SetColorFilter(CustomColors.GreyDarkColor, Android.Graphics.PorterDuff.Mode.SrcAtop);

            return ratingRangeView;
        }

        Android.Views.View GetManualButtons()
        {
            Android.Views.View manualButtonsView = ((Android.Views.LayoutInflater)Android.App.Application.Context.GetSystemService(Android.App.Application.LayoutInflaterService)).Inflate(Resource.Layout.item_dialog_ratting_button, null);

            Android.Widget.Button okRatingButton = manualButtonsView.FindViewById<Android.Widget.Button>(Resource.Id.okRatingButton);
            okRatingButton.Text = Core.TranslationManager.Translate("ratting.rate");
            // Unlike the built-in positive button, this one records the don't-ask choice before
            // showing the feedback prompt as well, then closes the rating dialog.
            okRatingButton.Click += (sender, e) => {
                if (rateBar.Rating < 5)
                {
                    Core.Helpers.StoredValuesHelper.DontAskMoreReviews();
                    SendEmail();
                }
                else
                {
                    Core.Helpers.StoredValuesHelper.DontAskMoreReviews();
                    Core.App.OpenBrowser.OpenStorePage();
                }
                // dialog is only assigned after this view is built, but clicks can only happen
                // once the dialog is shown, so by then it holds this dialog.
                dialog.Cancel();
            };

            Android.Widget.Button dontAskRatingButton = manualButtonsView.FindViewById<Android.Widget.Button>(Resource.Id.dontAskRatingButton);
            dontAskRatingButton.Text = Core.TranslationManager.Translate("ratting.dontask");
            dontAskRatingButton.Click += (sender, e) => {
                Core.Helpers.StoredValuesHelper.DontAskMoreReviews();
                dialog.Cancel();
            };

            Android.Widget.Button cancelRatingButton = manualButtonsView.FindViewById<Android.Widget.Button>(Resource.Id.cancelRatingButton);
            cancelRatingButton.Text = Core.TranslationManager.Translate("cancel");
            cancelRatingButton.Click += (sender, e) => {
                dialog.Cancel();
            };

            return manualButtonsView;
        }

        void SendEmail()
        {
            // Uses the context saved by PopUpReview, so it must run after a rating dialog has been
            // built.
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(mContext);
            alert.SetTitle(Core.TranslationManager.Translate("ratting.feedback"));
            alert.SetPositiveButton(Core.TranslationManager.Translate("addClass.buttonAction"), (sender, args1) =>
                                   {
                                       Core.Helpers.StoredValuesHelper.DontAskMoreReviews();
                                       Android.Content.Intent emailIntent = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                                       emailIntent.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { "feedback@app.example" });
                                       emailIntent.PutExtra(Android.Content.Intent.ExtraSubject, Core.TranslationManager.Translate("ratting.rate"));
                                       // The body joins two translated pieces around the current
                                       // account's email address; the message/rfc822 type asks for
                                       // apps that handle email messages.
                                       emailIntent.PutExtra(Android.Content.Intent.ExtraText, Core.TranslationManager.Translate("ratting.email").Replace("{{appname}}", "Zalnevan") + Core.Managers.AccountManager.SharedInstance().CurrentAccount().Email + Core.TranslationManager.Translate("ratting.email2"));

                                       emailIntent.SetType("message/rfc822");
                                       try
                                       {
                                           mContext.StartActivity(emailIntent);
                                       }
                                       catch (Android.Content.ActivityNotFoundException)
                                       {
                                           // When no app can send the mail, a short translated
                                           // toast is shown instead.
                                           Toast.MakeText(mContext, Core.TranslationManager.Translate("ratting.error"), ToastLength.Short).Show();
                                       }
                                   });
            alert.SetNegativeButton(Core.TranslationManager.Translate("cancel"), (sender, args1) =>
                                   {
                                       // Declining to give feedback also stops further review
                                       // requests.
                                       Core.Helpers.StoredValuesHelper.DontAskMoreReviews();
                                   });
            alert.Show();
        }
    }
}
