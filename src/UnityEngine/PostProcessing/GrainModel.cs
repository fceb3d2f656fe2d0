/*
 * Holds one film grain Settings value and exposes it through many interchangeable entry points:
 * the settings property and every GetSnapshot and SetSnapshot method read or replace the same
 * private m_Settings field. Each ApplyPreset method overwrites that field with the result of one
 * Settings factory. Reset restores the defaultSettings values, which are also the field's initial
 * value. Because Settings is a struct, reads hand out copies, so a caller that edits a returned
 * value must write it back through a setter or the property before the model changes. No call
 * order is required; whichever write runs last decides the stored value.
 */
using System;

namespace UnityEngine.PostProcessing
{
	/// <summary>
	/// Serializable allows Unity's serializer to save this model, including its private m_Settings
	/// field, when the model is stored inside a serialized object.
	/// </summary>
	[Serializable]
	public class GrainModel : PostProcessingModel
	{
		/// <summary>
		/// Returns a copy of the stored struct, not a reference, so editing the copy's fields
		/// leaves the model unchanged. GetSnapshot02 through GetSnapshot18 read the same field and
		/// return the same value.
		/// </summary>
		public GrainModel.Settings GetSnapshot01()
		{
			return this.m_Settings;
		}

		/// <summary>
		/// Virtual so a subclass can supply different values. All four fields are replaced at once:
		/// after this call GetSnapshot01 reports colored false, intensity 1557, size 1116 and
		/// luminanceContribution 1846. ApplyPreset03 installs the same factory result, so the two
		/// calls are interchangeable.
		/// </summary>
		public virtual void ApplyPreset01()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset50();
		}

		/// <summary>
		/// Overwrites the whole struct in one assignment; nothing here validates or clamps the
		/// incoming fields, so values outside the Range bounds declared on Settings are stored
		/// exactly as given. SetSnapshot02 through SetSnapshot16 follow the same path.
		/// </summary>
		public void SetSnapshot01(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public GrainModel.Settings GetSnapshot02()
		{
			return this.m_Settings;
		}

		/// <summary>
		/// Shares its factory with ApplyPreset05, so either call leaves the model in the same
		/// state, with colored false and intensity 1540.
		/// </summary>
		public virtual void ApplyPreset02()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset10();
		}

		public GrainModel.Settings GetSnapshot03()
		{
			return this.m_Settings;
		}

		public virtual void ApplyPreset03()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset50();
		}

		public void SetSnapshot02(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public void SetSnapshot03(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public void SetSnapshot04(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		/// <summary>
		/// Installs CreatePreset48, which keeps colored true, so grain stays colored, unlike the
		/// CreatePreset50 and CreatePreset10 results applied by the earlier preset methods.
		/// </summary>
		public virtual void ApplyPreset04()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset48();
		}

		public GrainModel.Settings GetSnapshot04()
		{
			return this.m_Settings;
		}

		public void SetSnapshot05(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public virtual void ApplyPreset05()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset10();
		}

		/// <summary>
		/// Uses the same factory as ApplyPreset22, so both leave intensity 1461, size 1131 and
		/// luminanceContribution 1396 in the model.
		/// </summary>
		public virtual void ApplyPreset06()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset15();
		}

		public GrainModel.Settings GetSnapshot05()
		{
			return this.m_Settings;
		}

		public GrainModel.Settings GetSnapshot06()
		{
			return this.m_Settings;
		}

		public GrainModel.Settings GetSnapshot07()
		{
			return this.m_Settings;
		}

		/// <summary>
		/// Each ApplyPreset call discards whatever a setter stored before; read a snapshot first if
		/// the previous value must be restored afterwards.
		/// </summary>
		public virtual void ApplyPreset07()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset12();
		}

		public void SetSnapshot06(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public void SetSnapshot07(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		/// <summary>
		/// Overrides the base Reset. defaultSettings builds a fresh struct on every access, so the
		/// model returns to colored true, intensity 0.5, size 1 and luminanceContribution 0.8
		/// regardless of which presets or setters ran earlier.
		/// </summary>
		public override void Reset()
		{
			this.m_Settings = GrainModel.Settings.defaultSettings;
		}

		public virtual void ApplyPreset08()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset46();
		}

		public GrainModel.Settings GetSnapshot08()
		{
			return this.m_Settings;
		}

		public virtual void ApplyPreset09()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset37();
		}

		public void SetSnapshot08(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public virtual void ApplyPreset10()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset47();
		}

		public virtual void ApplyPreset11()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset36();
		}

		public GrainModel.Settings GetSnapshot09()
		{
			return this.m_Settings;
		}

		public virtual void ApplyPreset12()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset35();
		}

		/// <summary>
		/// ApplyPreset15 calls the same factory, so these two presets produce identical settings
		/// with colored true and size 327.
		/// </summary>
		public virtual void ApplyPreset13()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset07();
		}

		public GrainModel.Settings GetSnapshot10()
		{
			return this.m_Settings;
		}

		public GrainModel.Settings GetSnapshot11()
		{
			return this.m_Settings;
		}

		public virtual void ApplyPreset14()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset30();
		}

		/// <summary>
		/// Same read and write path as the snapshot methods. Because Settings is a value type
		/// returned by a property, an assignment such as model.settings.intensity = 0.2f is
		/// rejected by the compiler; read into a local, change it, then assign the local back.
		/// </summary>
		public GrainModel.Settings settings
		{
			get
			{
				return this.m_Settings;
			}
			set
			{
				this.m_Settings = value;
			}
		}

		public GrainModel.Settings GetSnapshot12()
		{
			return this.m_Settings;
		}

		public GrainModel.Settings GetSnapshot13()
		{
			return this.m_Settings;
		}

		public void SetSnapshot09(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public virtual void ApplyPreset15()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset07();
		}

		/// <summary>
		/// CreatePreset02 leaves luminanceContribution out of its initializer, so after this call
		/// that field holds 0, the struct default, while colored, intensity and size come from the
		/// factory.
		/// </summary>
		public virtual void ApplyPreset16()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset02();
		}

		/// <summary>
		/// SerializeField lets Unity save this private field. The initializer supplies
		/// defaultSettings until a preset, a setter or serialized data replaces it, which matches
		/// what Reset restores.
		/// </summary>
		[SerializeField]
		private GrainModel.Settings m_Settings = GrainModel.Settings.defaultSettings;

		public virtual void ApplyPreset17()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset26();
		}

		public GrainModel.Settings GetSnapshot14()
		{
			return this.m_Settings;
		}

		public GrainModel.Settings GetSnapshot15()
		{
			return this.m_Settings;
		}

		public void SetSnapshot10(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public void SetSnapshot11(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public GrainModel.Settings GetSnapshot16()
		{
			return this.m_Settings;
		}

		public void SetSnapshot12(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public GrainModel.Settings GetSnapshot17()
		{
			return this.m_Settings;
		}

		/// <summary>
		/// Installs CreatePreset05, giving colored false, intensity 1026, size 1071 and
		/// luminanceContribution 1331.
		/// </summary>
		public virtual void ApplyPreset18()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset05();
		}

		public void SetSnapshot13(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public virtual void ApplyPreset19()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset44();
		}

		/// <summary>
		/// Installs CreatePreset03; like every preset call it replaces the whole struct rather than
		/// merging individual fields.
		/// </summary>
		public virtual void ApplyPreset20()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset03();
		}

		public void SetSnapshot14(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public virtual void ApplyPreset21()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset18();
		}

		public virtual void ApplyPreset22()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset15();
		}

		public void SetSnapshot15(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		public virtual void ApplyPreset23()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset08();
		}

		/// <summary>
		/// ApplyPreset24 maps to CreatePreset24, one of the few places where the two numbers line
		/// up; most preset methods call a factory with a different number.
		/// </summary>
		public virtual void ApplyPreset24()
		{
			this.m_Settings = GrainModel.Settings.CreatePreset24();
		}

		public GrainModel.Settings GetSnapshot18()
		{
			return this.m_Settings;
		}

		public void SetSnapshot16(GrainModel.Settings value)
		{
			this.m_Settings = value;
		}

		/// <summary>
		/// A plain value type: assigning one replaces all four fields together, and copies never
		/// share state, which is why the model's getters cannot expose the stored instance.
		/// </summary>
		[Serializable]
		public struct Settings
		{
			[Tooltip("Enable the use of colored grain.")]
			public bool colored;

			/// <summary>
			/// Range only sets the Inspector slider bounds of 0 to 1; assignments made in code,
			/// including the preset factories below, are stored without clamping.
			/// </summary>
			[Range(0f, 1f)]
			[Tooltip("Grain strength. Higher means more visible grain.")]
			public float intensity;

			[Tooltip("Grain particle size.")]
			[Range(0.3f, 3f)]
			public float size;

			/// <summary>
			/// Range here limits the Inspector slider to 0 through 1 in the same way; code that
			/// writes this field directly is not held to those bounds.
			/// </summary>
			[Tooltip("Controls the noisiness response curve based on scene luminance. Lower values mean less noise in dark areas.")]
			[Range(0f, 1f)]
			public float luminanceContribution;

			/// <summary>
			/// A property rather than a static field, so each read returns a new struct and no
			/// caller can alter the defaults used by Reset and the m_Settings initializer.
			/// </summary>
			public static GrainModel.Settings defaultSettings
			{
				get
				{
					return new GrainModel.Settings
					{
						colored = true,
						intensity = 0.5f,
						size = 1f,
						luminanceContribution = 0.8f
					};
				}
			}

			/// <summary>
			/// Each factory returns a new struct with its fields set through an object initializer;
			/// any field left out keeps its default value of false or 0.
			/// </summary>
			public static GrainModel.Settings CreatePreset01()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 93f,
					size = 173f,
					luminanceContribution = 193f
				};
			}

			/// <summary>
			/// luminanceContribution is omitted here, so the returned value carries 0f for it;
			/// ApplyPreset16 is the path that installs this result.
			/// </summary>
			public static GrainModel.Settings CreatePreset02()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1617f,
					size = 1448f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset20.
			/// </summary>
			public static GrainModel.Settings CreatePreset03()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1905f,
					size = 1912f,
					luminanceContribution = 563f
				};
			}

			public static GrainModel.Settings CreatePreset04()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1382f,
					size = 607f,
					luminanceContribution = 1055f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset18.
			/// </summary>
			public static GrainModel.Settings CreatePreset05()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1026f,
					size = 1071f,
					luminanceContribution = 1331f
				};
			}

			public static GrainModel.Settings CreatePreset06()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 126f,
					size = 75f,
					luminanceContribution = 1266f
				};
			}

			/// <summary>
			/// Called by both ApplyPreset13 and ApplyPreset15, so a change here affects both
			/// presets.
			/// </summary>
			public static GrainModel.Settings CreatePreset07()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1460f,
					size = 327f,
					luminanceContribution = 1176f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset23.
			/// </summary>
			public static GrainModel.Settings CreatePreset08()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 515f,
					size = 222f,
					luminanceContribution = 1839f
				};
			}

			public static GrainModel.Settings CreatePreset09()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1559f,
					size = 1101f,
					luminanceContribution = 1225f
				};
			}

			/// <summary>
			/// Called by both ApplyPreset02 and ApplyPreset05, so editing these values changes both
			/// presets.
			/// </summary>
			public static GrainModel.Settings CreatePreset10()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1540f,
					size = 1366f,
					luminanceContribution = 1360f
				};
			}

			public static GrainModel.Settings CreatePreset11()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1421f,
					size = 98f,
					luminanceContribution = 445f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset07.
			/// </summary>
			public static GrainModel.Settings CreatePreset12()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 322f,
					size = 1437f,
					luminanceContribution = 825f
				};
			}

			public static GrainModel.Settings CreatePreset13()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1761f,
					size = 946f,
					luminanceContribution = 1074f
				};
			}

			public static GrainModel.Settings CreatePreset14()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 472f,
					size = 1544f,
					luminanceContribution = 1482f
				};
			}

			/// <summary>
			/// Called by both ApplyPreset06 and ApplyPreset22.
			/// </summary>
			public static GrainModel.Settings CreatePreset15()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1461f,
					size = 1131f,
					luminanceContribution = 1396f
				};
			}

			public static GrainModel.Settings CreatePreset16()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1591f,
					size = 1236f,
					luminanceContribution = 958f
				};
			}

			public static GrainModel.Settings CreatePreset17()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1728f,
					size = 1305f,
					luminanceContribution = 418f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset21.
			/// </summary>
			public static GrainModel.Settings CreatePreset18()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 635f,
					size = 1829f,
					luminanceContribution = 535f
				};
			}

			public static GrainModel.Settings CreatePreset19()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1197f,
					size = 1716f,
					luminanceContribution = 547f
				};
			}

			public static GrainModel.Settings CreatePreset20()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1627f,
					size = 1285f,
					luminanceContribution = 1667f
				};
			}

			public static GrainModel.Settings CreatePreset21()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 473f,
					size = 1746f,
					luminanceContribution = 1305f
				};
			}

			public static GrainModel.Settings CreatePreset22()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 943f,
					size = 1908f,
					luminanceContribution = 1802f
				};
			}

			public static GrainModel.Settings CreatePreset23()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1174f,
					size = 239f,
					luminanceContribution = 229f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset24.
			/// </summary>
			public static GrainModel.Settings CreatePreset24()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 570f,
					size = 1296f,
					luminanceContribution = 1072f
				};
			}

			public static GrainModel.Settings CreatePreset25()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1167f,
					size = 1403f,
					luminanceContribution = 542f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset17.
			/// </summary>
			public static GrainModel.Settings CreatePreset26()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1738f,
					size = 602f,
					luminanceContribution = 741f
				};
			}

			public static GrainModel.Settings CreatePreset27()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1967f,
					size = 554f,
					luminanceContribution = 1526f
				};
			}

			public static GrainModel.Settings CreatePreset28()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 75f,
					size = 1305f,
					luminanceContribution = 1847f
				};
			}

			public static GrainModel.Settings CreatePreset29()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1573f,
					size = 222f,
					luminanceContribution = 878f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset14.
			/// </summary>
			public static GrainModel.Settings CreatePreset30()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 461f,
					size = 345f,
					luminanceContribution = 730f
				};
			}

			public static GrainModel.Settings CreatePreset31()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 684f,
					size = 184f,
					luminanceContribution = 890f
				};
			}

			public static GrainModel.Settings CreatePreset32()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1047f,
					size = 274f,
					luminanceContribution = 69f
				};
			}

			public static GrainModel.Settings CreatePreset33()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1756f,
					size = 1886f,
					luminanceContribution = 1312f
				};
			}

			public static GrainModel.Settings CreatePreset34()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1165f,
					size = 130f,
					luminanceContribution = 1218f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset12.
			/// </summary>
			public static GrainModel.Settings CreatePreset35()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 190f,
					size = 293f,
					luminanceContribution = 1727f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset11.
			/// </summary>
			public static GrainModel.Settings CreatePreset36()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 811f,
					size = 1711f,
					luminanceContribution = 598f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset09.
			/// </summary>
			public static GrainModel.Settings CreatePreset37()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1819f,
					size = 103f,
					luminanceContribution = 81f
				};
			}

			public static GrainModel.Settings CreatePreset38()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 323f,
					size = 143f,
					luminanceContribution = 1522f
				};
			}

			public static GrainModel.Settings CreatePreset39()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1301f,
					size = 1368f,
					luminanceContribution = 1737f
				};
			}

			public static GrainModel.Settings CreatePreset40()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 392f,
					size = 1209f,
					luminanceContribution = 1509f
				};
			}

			public static GrainModel.Settings CreatePreset41()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1830f,
					size = 1465f,
					luminanceContribution = 1374f
				};
			}

			public static GrainModel.Settings CreatePreset42()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 852f,
					size = 986f,
					luminanceContribution = 960f
				};
			}

			public static GrainModel.Settings CreatePreset43()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 413f,
					size = 1634f,
					luminanceContribution = 1131f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset19.
			/// </summary>
			public static GrainModel.Settings CreatePreset44()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1441f,
					size = 920f,
					luminanceContribution = 199f
				};
			}

			public static GrainModel.Settings CreatePreset45()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 372f,
					size = 699f,
					luminanceContribution = 1399f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset08.
			/// </summary>
			public static GrainModel.Settings CreatePreset46()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 132f,
					size = 185f,
					luminanceContribution = 1878f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset10.
			/// </summary>
			public static GrainModel.Settings CreatePreset47()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 450f,
					size = 1798f,
					luminanceContribution = 1276f
				};
			}

			/// <summary>
			/// Reached through ApplyPreset04, the only preset method shown that calls it.
			/// </summary>
			public static GrainModel.Settings CreatePreset48()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1564f,
					size = 409f,
					luminanceContribution = 1438f
				};
			}

			public static GrainModel.Settings CreatePreset49()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1043f,
					size = 1021f,
					luminanceContribution = 1939f
				};
			}

			/// <summary>
			/// Called by both ApplyPreset01 and ApplyPreset03, so these values are what either call
			/// stores.
			/// </summary>
			public static GrainModel.Settings CreatePreset50()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 1557f,
					size = 1116f,
					luminanceContribution = 1846f
				};
			}

			public static GrainModel.Settings CreatePreset51()
			{
				return new GrainModel.Settings
				{
					colored = true,
					intensity = 1486f,
					size = 786f,
					luminanceContribution = 268f
				};
			}

			/// <summary>
			/// Like the other factories, this builds a fresh value on each call, so the caller owns
			/// the result and may change it freely before passing it to a setter.
			/// </summary>
			public static GrainModel.Settings CreatePreset52()
			{
				return new GrainModel.Settings
				{
					colored = false,
					intensity = 797f,
					size = 1349f,
					luminanceContribution = 579f
				};
			}
		}
	}
}
