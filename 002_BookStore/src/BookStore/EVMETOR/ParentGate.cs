using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore.EVMETOR
{
	/// <summary>
	/// The gate that asks for a grown-up before a guarded action: it asks a multiplication and
	/// passes only when the answer typed is its product. The OK and cancel buttons call
	/// BtnOkClick and BtnCancelClick.
	/// </summary>
	public class ParentGate : WindowBase
	{
		public Text questionText;
		public InputField answerField;

		private int answer;
		private Action<bool> result;

		/// <summary>
		/// result gets true when the gate is passed, false on cancel or a wrong answer.
		/// </summary>
		public void Show(Action<bool> result)
		{
			this.result = result;
			int a = UnityEngine.Random.Range(3, 10);
			int b = UnityEngine.Random.Range(3, 10);
			answer = a * b;
			questionText.text = a + " x " + b + " = ?";
			answerField.text = string.Empty;
			base.Show((Action)null);
		}

		public void BtnOkClick()
		{
			int value;
			Close(int.TryParse(answerField.text.Trim(), out value) && value == answer);
		}

		public void BtnCancelClick()
		{
			Close(false);
		}

		/// <summary>
		/// The result is taken before it runs, so each showing answers once.
		/// </summary>
		private void Close(bool passed)
		{
			Action<bool> callback = result;
			result = null;
			Hide();
			if (callback != null)
				callback(passed);
		}
	}
}
