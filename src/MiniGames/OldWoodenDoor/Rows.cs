/*
 * Holds the puzzle numbers in a flat array, section-major at section * NumRings + ring, with each
 * section meant to sum to Checksum. The setters keep that relation: the indexer caps a value to
 * what its section allows, lowering Checksum spreads the cut over each section, and resizing
 * remaps the data through Rebuild. Shuffle copies the data into the buffer that the read indexer
 * serves from, so it must run before any read.
 */
using UnityEngine;


namespace MiniGames.OldWoodenDoor {

public class Rows : MonoBehaviour {
	private int[]				_shuffle;
					[SerializeField]
					private	int	_checksum = 50;
					[SerializeField]
					private	int	_numRings = 4;
					[SerializeField]
					private	int	_numSections = 6;
					[SerializeField]
					private	int[]	_data = new int[48];

	public int NumRings {
		get { return _numRings; }
		set {
			int[] data;
			if ( Rebuild( value, _numSections, out data ) )
				_data = data;

			_numRings = value;
		}
	}

	public int NumSections {
		get { return _numSections; }
		set {
			int[] data;
			if ( Rebuild( _numRings, value, out data ) )
				_data = data;

			_numSections = value;
		}
	}

	public int Checksum {
		get { return _checksum; }
		set {
			// Lowering the checksum by d takes d / NumRings from each entry and the remainder from
			// the section's largest entry, each floored at 0. Going from 50 to 41 with 4 rings
			// gives d = -9, so every entry loses 2 and the largest loses 1 more. Raising the
			// checksum leaves the data unchanged.
			var cs = Mathf.Clamp( value, 0, 99 );
			var d = cs - _checksum;

			if ( d < 0 ) {
				var dx		= d / _numRings;
				var dy		= d % _numRings;
				var	xNum	= _numSections;
				var	yNum	= _numRings;

				for ( var x = 0; x < xNum; ++x ) {
					var	maxId	= x * yNum;
					var	maxVal	= 0;

					for ( var y = 0; y < yNum; ++y ) {
						var id	= x * yNum + y;
						var	i	= _data[id];

						if ( maxVal < i ) {
							maxVal	= i;
							maxId	= id;
						}

						_data[id]	= Mathf.Max( 0, i + dx );
					}

					_data[maxId]	= Mathf.Max( 0, _data[maxId] + dy );
				}
			}

			_checksum = cs;
		}
	}

	public int this[int x, int y] {
		get { return _shuffle[y * _numRings + x]; }
		set {
			var idx = y * _numRings + x;
			var sum = 0;

			for ( var i = 0; i < _numRings; ++i )
				sum += _data[y * _numRings + i];

			// Caps the value to what the rest of the section leaves; with a checksum of 50 and the
			// others summing to 35, the allowed range is 0..15.
			_data[idx] = Mathf.Clamp( value, 0, _checksum - ( sum - _data[idx] ) );
		}
	}

	public int this[int y] {
		get {
			var sum = 0;

			for ( var i = 0; i < _numRings; ++i )
				sum += _data[y * _numRings + i];

			return _checksum - sum;
		}
	}

	public void Shuffle() {
		_shuffle = new int[48];
		_data.CopyTo( _shuffle, 0 );

		for ( var i = 0; i < _numSections; ++i )
			ShuffleRow( i * _numRings, _numRings );
	}

	private void ShuffleRow( int start, int count ) {
		while ( count > 1 ) {
			var lastIndex	= start + ( --count );
			// Random.Range with ints excludes its upper bound, so each slot swaps with a strictly
			// earlier one, mixing one section's numbers among the rings without changing their
			// sum.
			var randomIndex	= Random.Range( start, lastIndex );
			var val			= _shuffle[randomIndex];

			_shuffle[randomIndex]	= _shuffle[lastIndex];
			_shuffle[lastIndex]		= val;
		}
	}

	private bool Rebuild( int numRings, int numSections, out int[] data ) {
		data = _data;

		if ( numRings != _numRings || numSections != _numSections ) {
			data = new int[numRings * numSections];

			if ( _data != null ) {
				var xMin = Mathf.Min( numSections, _numSections );
				var yMin = Mathf.Min( numRings, _numRings );

				for ( var x = 0; x < xMin; ++x ) {
					for ( var y = 0; y < yMin; ++y )
						data[x * numRings + y]	= _data[x * _numRings + y];
				}

				// Numbers of removed rings are added to the first ring of the same section, which
				// keeps each section's sum.
				if ( yMin < _numRings ) {
					for ( var x = 0; x < xMin; ++x ) {
						for ( var y = yMin; y < _numRings; ++y )
							data[x * yMin]	+= _data[x * _numRings + y];
					}
				}
			}

			return true;
		}

		return false;
	}
}

}
