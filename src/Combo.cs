/*
 * Collects particle indices into a combo around one main particle. AddParticle appends an index
 * and raises the size count. GetComboArray turns the list into a plain int array, and GetComboMap
 * turns it into a 0/1 flag array over all particle slots.
 */
using System.Collections;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Nucleus
{
	/// <summary>
	/// Summary description for Combo.
	/// </summary>
	public class Combo
	{
		private int comboID;
		/// <summary>
		/// Starts at 1 because the main particle counts toward the size without being stored in
		/// comboList, so after n AddParticle calls ComboSize is n + 1.
		/// </summary>
		private int comboSize = 1;
		private int mainParticle;
		private ArrayList comboList;
		private bool partOfCascade = false;
		
		public Combo(int comboID, int mainParticle)
		{
			this.comboID = comboID;
			this.mainParticle = mainParticle;
			comboList = new ArrayList();
		}

		public ArrayList ComboList
		{
			get { return comboList; }
		}

		public int MainParticle
		{
			get { return mainParticle; }
			set { mainParticle = value; }
		}

		public int ComboSize
		{
			get { return comboSize; }
		}

		public bool PartOfCascade
		{
			get { return partOfCascade; }
			set { partOfCascade = value; }
		}

		public void AddParticle(int newIndex)
		{
			comboList.Add(newIndex);
			comboSize += 1;
		}

		public int[] GetComboArray()
		{
			int[] returnArray = new int[comboList.Count];
			
			for(int i=0; i<comboList.Count; ++i)
				returnArray[i] = (int)comboList[i];

			return returnArray;
		}

		/// <summary>
		/// Every index in comboList must be below size; with size 5 and list {1, 3} the map is 0,
		/// 1, 0, 1, 0.
		/// </summary>
		public int[] GetComboMap(int size)
		{
			int[] comboMap = new int[size];
			
			for(int i=0; i<size; ++i)
				comboMap[i] = 0;

			foreach(int i in comboList)
				comboMap[i] = 1;
			
			return comboMap;
		}
	}
}
