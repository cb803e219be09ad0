/*
 * Lets the user pick a file and turns it into a Document. ShowDocumentPicker runs on a worker task
 * and sends every callback to the main thread through NavigationService.RunOnMainThread. It
 * reports loading(true) before the picker opens and loading(false) on each outcome. Files of
 * 26214400 bytes or more are rejected with a size message, and any fault reports a generic
 * failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using AndroidX.Activity.Result.Contract;
using Zalnevan.Core;
using Zalnevan.Core.Helpers;
using Zalnevan.Core.Models;

namespace Zalnevan.Droid.Services
{
	public static class MediaService
	{
		public static void ShowDocumentPicker(
			Action<Document> selectedFile,
			Action<bool> loading,
			Action<string> error)
		{
			Task.Run(async () =>
			{
var fileTypes = UriHelper.GetMimeTypes();

				Core.App.NavigationService.RunOnMainThread(() => loading(true));

				var fileData = await FilePicker.PickAsync(new PickOptions
				{
					FileTypes = fileTypes
				});

				if (fileData is not null)
				{
					await Task.Delay(1000);
					using var sourceStream = await fileData.OpenReadAsync();

					// 26214400 is 25 × 1024 × 1024, matching the 25 inserted into the size
					// message.
					if(sourceStream.Length < 26214400)
					{
						var sourceArray = new MemoryStream();
						sourceStream.CopyTo(sourceArray);
						var fileName = fileData.FileName;
						// The extension is the text after the last dot, so "report.final.pdf"
						// gives extension "pdf" and name "report.final". A name without a dot
						// yields the whole name as the extension.
						var splitzadoArray = fileName.Split(".");
						var fileExtension = splitzadoArray[^1];
						// Only the final ".ext" is removed.
						fileName = Path.GetFileNameWithoutExtension(fileName);

						var document = Document.CreateDocument(
							fileName,
							fileExtension,
							sourceArray.ToArray());

						Core.App.NavigationService.RunOnMainThread(() =>
						{
							selectedFile(document);
							loading(false);
						});
					}
					else
					{
						Core.App.NavigationService.RunOnMainThread(() =>
						{
							loading(false);
							error(TranslationManager.Translate("settings.file.invalid.size").Replace("{{p1}}", 25.ToString()));
						});
					}
				
				}
				else
				{
					Core.App.NavigationService.RunOnMainThread(() =>
					{
						loading(false);
					});
				}
			}).ContinueWith(t => Core.App.NavigationService.RunOnMainThread(() =>
			{
				loading(false);
				error(TranslationManager.Translate("settings.file.failed"));
			}), TaskContinuationOptions.OnlyOnFaulted);
		}
	}
}
