/*
 * Base type for Firestore-backed models, which raises property-change notifications and keeps the
 * document id and reference.
 */
using System;
using MvvmCross.ViewModels;
using Plugin.Firebase.Firestore;

namespace Zalnevan.Core.Models
{
	/// <summary>
	/// Class for representing all data received from Firebase
	/// </summary>
	public class BaseFirebaseObject : MvxNotifyPropertyChanged, IFirestoreObject
	{
		[FirestoreProperty("guid")]
		public string Guid { get; protected set; }

		/// <summary>
		/// An existing Guid is never overwritten. A null reference leaves both Guid and
		/// OriginalReference unchanged.
		/// </summary>
		public void EnsureGuid(IDocumentReference docReference)
		{
			if (docReference != null)
			{
				if (string.IsNullOrWhiteSpace(Guid) && !string.IsNullOrEmpty(docReference.Id))
				{
					Guid = docReference.Id;
				}
				OriginalReference = docReference;
			}
		}

		public IDocumentReference OriginalReference { get; set; }
	}
}
