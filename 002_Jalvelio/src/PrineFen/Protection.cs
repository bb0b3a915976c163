namespace PrineFen
{
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.GamerServices;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Storage;
	using ValsaRel;
	
	
	/// <summary>
	/// Shield inheriting class
	/// </summary>
	public class Protection : EquipmentItem
	{		
		
		/// <summary>
		/// Retreives the shield's physical defense
		/// </summary>
		public int PDef
		{
			get
			{
				// A shield with no health left still protects, but at half strength; any positive
				// health gives the full value.
				float factor = health > 0 ? 1f : 0.5f ;
				// Stats are looked up by id on every read instead of being cached. Edits to the
				// database entry show up immediately, and Game must be a Jalvelio or the cast
				// throws.
				ProtectionData data = ((Jalvelio)Game).db.ProtectionData(id);
				// The cast truncates toward zero, so odd stats lose a point when halved. For
				// example, pdef 7 at health 0 gives 3.5, which returns 3.
				return (int)( factor * data.pdef );
			}
			
		}
		
		
		/// <summary>
		/// Retreives the shield's magical defense
		/// </summary>
		public int MDef
		{
			get
			{
				// Same halving rule as PDef, applied to the magical defense value.
				float factor = health > 0 ? 1f : 0.5f ;
				ProtectionData data = ((Jalvelio)Game).db.ProtectionData(id);
				return (int)( factor * data.mdef );
			}
			
		}
		
		
		/// <summary>
		/// Retreives the shield's evade bonus
		/// </summary>
		public int Eva
		{
			get
			{
				// Same halving rule as PDef, applied to the evade bonus.
				float factor = health > 0 ? 1f : 0.5f ;
				ProtectionData data = ((Jalvelio)Game).db.ProtectionData(id);
				return (int)( factor * data.eva );
			}
			
		}
		
		
		/// <summary>
		/// Retreives the shield's icon
		/// </summary>
		public override Texture2D Icon
		{
			get
			{
				// The icon, and every bonus below, ignores health. Only PDef, MDef and Eva are
				// reduced when the shield is broken.
				ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
				return data.icon;
			}
			
		}
		
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="data">Shield's data</param>
		/// <param name="game">Game instance</param>
		public Protection(ProtectionData data, Game game) : base(game)
		{		
			// Only the id is kept from the data passed in. Every other value is fetched again
			// through that id, so it must match an entry the database can return.
			id = data.id;
			// Each new shield starts with 4 health. The defensive stats drop to half only once
			// health reaches 0 or below.
			health = 4;
		}
		
		
		/// <summary>
		/// This shield's name
		/// </summary>
		/// <returns>The shield's name</returns>
		public override string Name()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.name;
		}
		
		
		/// <summary>
		/// This shield's type
		/// </summary>
		/// <returns>The shield's type</returns>
		public override EquipmentType EquipmentType()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.type;
		}
		
		
		/// <summary>
		/// This shield's price
		/// </summary>
		/// <returns>The shield's price</returns>
		public override int Price()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.price;
		}
		
		
		/// <summary>
		/// This shield's strenght bonus
		/// </summary>
		/// <returns>The shield's strenght bonus</returns>
		public override int StrenghtPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.strenghtPlus;
		}
		
		
		/// <summary>
		/// This shield's accuracy bonus
		/// </summary>
		/// <returns>The shield's accuracy bonus</returns>
		public override int AccuracyPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.accuracyPlus;
		}
		
		
		/// <summary>
		/// This shield's dexterity bonus
		/// </summary>
		/// <returns>The shield's dexterity bonus</returns>
		public override int DexterityPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.dexterityPlus;
		}
		
		
		/// <summary>
		/// This shield's intelligence bonus
		/// </summary>
		/// <returns>The shield's intelligence bonus</returns>
		public override int IntelligencePlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.intelligencePlus;
		}
		
		
		/// <summary>
		/// This shield's vitality bonus
		/// </summary>
		/// <returns>The shield's vitality bonus</returns>
		public override int VitalityPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.vitalityPlus;
		}
		
		
		/// <summary>
		/// This shield's resist bonus
		/// </summary>
		/// <returns>The shield's resist bonus</returns>
		public override int ResistPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.resistPlus;
		}
		
		
		/// <summary>
		/// This shield's speed bonus
		/// </summary>
		/// <returns>The shield's speed bonus</returns>
		public override int SpeedPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.speedPlus;
		}
		
		
		/// <summary>
		/// This shield's max HP bonus
		/// </summary>
		/// <returns>The shield's max HP bonus</returns>
		public override int MaxHpPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.maxHPPlus;
		}
		
		
		/// <summary>
		/// This shield's max MP bonus
		/// </summary>
		/// <returns>The shield's max MP bonus</returns>
		public override int MaxMpPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.maxMPPlus;
		}
		
		
		/// <summary>
		/// This shield's description
		/// </summary>
		/// <returns>The shield's description</returns>
		public override string Description()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.description;
		}
		
		
		/// <summary>
		/// Obtains the walk range bonus of this shield
		/// </summary>
		/// <returns>The walk range bonus</returns>
		public int WalkRangePlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.walkRangePlus;
		}
		
		
		/// <summary>
		/// Obtains the jump range bonus of this shield
		/// </summary>
		/// <returns>The jump range bonus</returns>
		public int JumpPlus()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.jumpPlus;
		}
		
		
		/// <summary>
		/// Determines the damage factor of an element when committed against an
		/// unit carrier of this equipment
		/// </summary>
		/// <param name="element">Element</param>
		/// <returns>Elemental damage factor</returns>
		public int ElementalAffinity
			( Element element )
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			// The factor comes straight from the database entry. No health scaling is applied
			// here.
			return data.ElementalDamageFactor(element);
		}
		
		
		/// <summary>
		/// Obtains the resistance of unit carriers of this shield to
		/// a status alteration condition
		/// </summary>
		/// <param name="stateId">Status alteration id</param>
		public int StateResistance (int stateId)
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			// This value is not halved when the shield is broken either.
			return data.StateResistance(stateId);
		}
		
		
		/// <summary>
		/// Obtains the automatic state alteration infliction settings
		/// of this shield when equipped to a unit
		/// </summary>
		/// <returns>Automatic state alteration settings</returns>
		public List<StateChange> AutoStateChanges ()
		{
			ProtectionData data = ((Jalvelio)this.Game).db.ProtectionData(id);
			return data.autoStateChanges;
		}
	}
}
