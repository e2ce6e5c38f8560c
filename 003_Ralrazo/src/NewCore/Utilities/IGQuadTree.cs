using System;
using System.Collections.Generic;
using System.Linq;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.Views;

namespace Ralrazo.NewCore.Utilities
{
    public class IGQuadTree
    {
        QuadNode quadRoot;
        
        public QuadNode QuadRoot
        {
            get { return quadRoot; }
            set { quadRoot = value; }
        }

		public IGQuadTree(List<GeoMedia> geoMediaList)
		{
			//Start tree from the boundary of earth
			QuadRoot = new QuadNode(new Region(-180, 90, 180, -90));
			ImportGeoMediaList(geoMediaList);
		}

        public void ImportGeoMediaList(List<GeoMedia> geoMediaList)
		{
			foreach (GeoMedia media in geoMediaList) {
				quadRoot.Insert((media));
			}
		}

		/// <summary>
		/// Returns the cluster list for a Region in Quadtree
		/// </summary>
		/// <param name="queryRegion"></param>
		public List<Cluster> GetClustersInRegion(Region queryRegion, double clusterDistance)
		{
            List<GeoMedia> mediaList = QuadRoot.QueryGeoMedia(queryRegion);
            List<Cluster> ClusterList = new List<Cluster>();

			Cluster itemCluster;
			bool mediaCouldBeFitted = false;

			// Greedy clustering: each remaining media either joins the first cluster within
			// clusterDistance or starts a new cluster that takes every media near it.
			while (mediaList.Count > 0)
			{
				itemCluster = null;
				mediaCouldBeFitted = false;

				GeoMedia currentMedia = mediaList.First();
				mediaList.Remove(currentMedia);

				//Just skip photos that were already removed
				if (PhotosMapPage.RemovedMedia.Contains(currentMedia.MediaId))
					continue;

			    // The first cluster in range is used, not necessarily the nearest one.
			    foreach (var cluster in ClusterList)
			        if ((cluster.DistanceToPoint(currentMedia.Latitude, currentMedia.Longitude) < clusterDistance))
			        {
			            itemCluster = cluster;
			            break;
			        }

				//Got the nearest cluster, now to add media
				if (itemCluster != null)
				{
					itemCluster.AddGeoMedia(currentMedia);
					mediaCouldBeFitted = true;
				}

				//Could not fit the media in any cluster, hence create a new cluster
				//by getting all the mediasNear current media
				if (!mediaCouldBeFitted)
				{
					itemCluster = new Cluster();
					itemCluster.AddGeoMedia(currentMedia);

                    List<GeoMedia> remainingMedia = new List<GeoMedia>();

					//Find all mediasNear this clusterCenter - these mediasNear would be 
					//removed from the list
					foreach (GeoMedia media in mediaList)
					{
						if (PhotosMapPage.RemovedMedia.Contains(media.MediaId))
							continue;

						// Distance is measured from the cluster as it grows, so the result depends
						// on the query order.
						if (itemCluster.DistanceToPoint(media.Latitude, media.Longitude) < clusterDistance)
							itemCluster.AddGeoMedia(media);
						else
							remainingMedia.Add(media);
					}

					ClusterList.Add(itemCluster);
					mediaList = remainingMedia;
				}
			}

			return ClusterList;
		}
    }

    public class QuadNode
    {
        public List<GeoMedia> geoMediaList;
        public Region Region;

        private QuadNode[] nodes = new QuadNode[4];
        public QuadNode this[Direction direction]
        {
            get
            {
                switch (direction)
                {
                    case Direction.NW: return this.nodes[0];
                    case Direction.NE: return this.nodes[1];
                    case Direction.SW: return this.nodes[2];
                    case Direction.SE: return this.nodes[3];
                    default: return null;
                }
            }
            set
            {
                switch (direction)
                {
                    case Direction.NW: this.nodes[0] = value;
                        break;
                    case Direction.NE: this.nodes[1] = value;
                        break;
                    case Direction.SW: this.nodes[2] = value;
                        break;
                    case Direction.SE: this.nodes[3] = value;
                        break;
                }
            }
        }
        private readonly int MAX_NODE_CAPACITY = 4;

        public QuadNode(Region rect)
        {
            geoMediaList = new List<GeoMedia>();
            Region = rect;
        }

       	/// <summary>
		/// Queries media in a region recursively from this quad node
		/// </summary>
		/// <param name="queryRegion"></param>
		/// <returns></returns>
		public List<GeoMedia> QueryGeoMedia(Region queryRegion)
		{
            List<GeoMedia> resultMedia = new List<GeoMedia>();

            // A node fully inside the query returns all its media without testing each point.
            if (queryRegion.ContainsRegion(Region))
                //Get all point
                resultMedia = geoMediaList.ToList();
            else if (queryRegion.InsersectsRegion(Region)){
                //Find the point which are save to the result
                resultMedia.AddRange(geoMediaList.Where(queryRegion.ContainsMedia));
            }

			//Get the data from nodes
			if (nodes[0] != null)
			{
				//NW nodes
				resultMedia.AddRange(this[Direction.NW].QueryGeoMedia(queryRegion));
				//NE nodes
				resultMedia.AddRange(this[Direction.NE].QueryGeoMedia(queryRegion));
				//SW nodes
				resultMedia.AddRange(this[Direction.SW].QueryGeoMedia(queryRegion));
				//SE nodes
				resultMedia.AddRange(this[Direction.SE].QueryGeoMedia(queryRegion));
			}

			return resultMedia;
		}

		/// <summary>
		/// Adds a media point to this node or its children nodes
		/// </summary>
		/// <param name="media"></param>
		/// <returns></returns>
		public bool Insert(GeoMedia media)
		{
			//If this point is not inside this nodes boundary then do nothing
            if (!Region.ContainsMedia(media)) return false;

            //If the media capacity is not filled then the media to the main media list
            if (geoMediaList.Count < MAX_NODE_CAPACITY)
            {
                geoMediaList.Add(media);
                return true;
            }

            //We still have media to accomodate
            //If we have not added any children nodes then create one
            if (this[Direction.NW] == null)
                subdivide();

            //Start to insert the data in child nodes
            if (this[Direction.NW].Insert(media)) return true;
            if (this[Direction.NE].Insert(media)) return true;
            if (this[Direction.SW].Insert(media)) return true;
            // Media is reported as inserted even if SE rejects it too, so media on a shared
            // boundary can be counted here but stored nowhere.
            if (this[Direction.SE].Insert(media));//Start inserting in SE node
            return true;
        }

        /// <summary>
        /// Children split at the center; a point on a shared edge goes to the first child, in NW,
        /// NE, SW, SE order, whose region contains it.
        /// </summary>
        private void subdivide()
        {
            //Divide this nodes boundary in four and create children node
            //for each part

            //NW
            this[Direction.NW] = new QuadNode(new Region(Region.Left, Region.Top, Region.CenterX, Region.CenterY));
            //NE
            this[Direction.NE] = new QuadNode(new Region(Region.CenterX, Region.Top, Region.Right, Region.CenterY));
            //SW
            this[Direction.SW] = new QuadNode(new Region(Region.Left, Region.CenterY, Region.CenterX, Region.Bottom));
            //SE
            this[Direction.SE] = new QuadNode(new Region(Region.CenterX, Region.CenterY, Region.Right, Region.Bottom));
        }
    }
}
