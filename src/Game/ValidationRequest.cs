/*
 * Builds the request for server-side receipt validation and checks the response. GetRequestPayload
 * sends the platform, a fixed product tag, the store receipt and the player id as UTF-8 JSON.
 * Parsing accepts a purchase only when the response reports success, its receipt's bundle id
 * equals the app identifier and the first in-app item has the expected product id, both compared
 * ignoring case. Every other outcome is logged and returns false.
 */
using ObleNia.PaymentSystem;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Game
{
	public class ValidationRequest : IValidationRequest
	{
		[System.Serializable]
		private class ResultAnswer
		{
			public bool success;
		}

		[System.Serializable]
		private class FailedAnswer
		{
			public string result;
		}

		[System.Serializable]
		private class InAppItem
		{
			public string product_id;
		}

		[System.Serializable]
		private class Receipt
		{
			[SerializeField]
			private string bundle_id;
			[SerializeField]
			private InAppItem[] in_app;

			private bool NullOrEmptyInApp()
			{
				return in_app == null || in_app.Length == 0;
			}

			/// <summary>
			/// The empty check must come first, because an empty array would make the upper clamp
			/// bound -1.
			/// </summary>
			public bool Validate(string bundleId, string productId, int index = 0)
			{
				if (!string.Equals(bundleId, bundle_id, System.StringComparison.OrdinalIgnoreCase)) return false;
				if (NullOrEmptyInApp()) return false;
				// Rejects an index outside 0..Length-1: with two items, index 2 clamps to 1 and
				// fails.
				if (index != Mathf.Clamp(index, 0, in_app.Length - 1)) return false;

				InAppItem subItem = in_app[index];
				return string.Equals(subItem.product_id, productId, System.StringComparison.OrdinalIgnoreCase);
			}
		}

		[System.Serializable]
		private class Answer
		{
			public Receipt receipt;
			public int hr_from_purchase;
		}

		[System.Serializable]
		private class SuccessAnswer
		{
			[SerializeField]
			private Answer result;

			public bool Validate(string bundleId, string productId)
			{
				return result.receipt.Validate(bundleId, productId, 0);
			}
		}

		public ValidationRequest() { }

		public string Uri
		{
			get { return "https://validation.example/dev/validate"; }
		}

		public byte[] GetRequestPayload(string platform, PaymentResult result)
		{

			// Without a receipt there is no payload, and null is returned.
			if (result.ReceiptInfo.Receipt == null) return null;
		    var dict = new Dictionary<string, string>
		    {
		        {"platform", platform},
		        {"product", "ha"},
		        {"receipt", result.ReceiptInfo.Receipt},
                {"user_uuid", Player.Id}
		    };
		    var json = fastJSON.JSON.ToJSON(dict);
			return Encoding.UTF8.GetBytes(json);
		}

		/// <summary>
		/// The body is parsed up to three times: first for the success flag, and then as the full
		/// success or failure shape. A body without "success" reads as false.
		/// </summary>
		public bool Parsing(string productId, byte[] answer)
		{
			bool validateResult = false;
			string str = Encoding.UTF8.GetString(answer);
			ResultAnswer resultAnswer = JsonUtility.FromJson<ResultAnswer>(str);
			if (resultAnswer.success) {
				SuccessAnswer successAnswer = JsonUtility.FromJson<SuccessAnswer>(str);
				validateResult = successAnswer.Validate(Application.identifier, productId);
				if (validateResult) {
					Debug.Log("ValidationRequest result: SUCCESS");
				} else {
					Debug.LogErrorFormat("ValidationRequest result: FAILED");
				}
			} else {
				FailedAnswer failedAnswer = JsonUtility.FromJson<FailedAnswer>(str);
				Debug.LogErrorFormat("##### ValidationRequest [FAILED]: \"{0}\"", failedAnswer.result);
			}

			return validateResult;
		}
	}
}
