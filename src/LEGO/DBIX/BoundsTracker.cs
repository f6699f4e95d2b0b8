using UnityEngine;
using static LEGO.DBIX.Model.Submodel;

namespace LEGO.DBIX
{
	/// <summary>
	/// Bounds Tracker - when created - calculates the combined bounds of all models
	/// gets called by the camera if the current and target bounds differ to a certain amount
	/// </summary>
	public class BoundsTracker
	{
		private Bounds _bounds;
		private BiPlayer _biPlayer;

		public BoundsTracker(BiPlayer biPlayer)
		{
			_biPlayer = biPlayer;
			ProcessBounds();
		}

		/// <summary>
		/// PathBricks must hold at least one brick, or the index throws; the first brick seeds the
		/// bounds so the origin is not included.
		/// </summary>
		private void ProcessBounds()
		{
			var pathBricks = _biPlayer.PathBricks;
			_bounds = pathBricks[0].BrickBounds;
			for (int i = 1; i < pathBricks.Count; ++i)
				_bounds.Encapsulate(pathBricks[i].BrickBounds);
		}

		/// <summary>
		/// Returns bounds of path. Can be expanded with parameter or calculated on demand.
		/// </summary>
		/// <param name="boundsOverExtent"> expand bounds with this parameter. 
		/// default 0 will return bounds that completely envelope the path as defined by the building instruction.
		/// This might result in bigger apparent bounding boxes as the model bounds are precalculated affected by rotation.
		/// </param>
		/// <param name="recalculate"> if true bounds will be calculated in real time instead of stored in a field.
		/// This can be used to calculate a specific bound if bricks are hidden and this hides the full extent of the path.</param>
		public Bounds GetBounds(float boundsOverExtent = 0f, bool recalculate = false)
		{
			if (recalculate)
			{
				ProcessBounds();
			}
			// Bounds is a struct, so the stored bounds are never widened by Expand or Encapsulate
			// here.
			Bounds final = _bounds;
			// Expand grows the full size, so each side moves out by half, e.g. 2 adds 1 on each
			// side.
			final.Expand(boundsOverExtent);
			return final;
		}

		/// <summary>
		/// Return a bounds that envelope the current bound of the path and the supplied coordinates given in local coordinates of the path.
		/// If the bounds of the path already contain the supplied coordinates the bounds are left unchanged by default.
		/// </summary>
		/// <param name="point">The point in local path coordinates that would like to be provided within the bound.</param>
		/// <param name="boundsOverExtent"> expand bounds with this parameter. 
		/// default 0 will return bounds that completely envelope the path as defined by the building instruction.</param>
		public Bounds GetExtendedBoundsWithPoint(Vector3 point, float boundsOverExtent = 0f)
		{
			Bounds final = _bounds;
			final.Encapsulate(point);
			final.Expand(boundsOverExtent);
			return final;
		}
	}
}
