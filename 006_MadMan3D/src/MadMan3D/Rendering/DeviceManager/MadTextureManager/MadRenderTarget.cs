/*
 * Wraps a RenderTarget2D as a texture entry and keeps its size, format and multisample settings so
 * the target can be rebuilt after a device reset. The constructor stores the settings and builds
 * the first target through OnDeviceReset, and OnDeviceLost drops that target. Resize only records
 * a new size, which takes effect at the next reset, while ResizeInstant swaps in a new target at
 * once.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Base3DWrappers;
namespace MadMan3D.Rendering.DeviceManager.MadTextureManager
{
    internal class MadRenderTarget : MadTexture
    {
        private int Width;
        private int Height;
        private int MipLevels;
        private SurfaceFormat Format;
        private MultiSampleType MultiSampleType;
        private int MultiSampleQuality;
        public RenderTarget2D RenderTarget;
        
        
        
        /// <summary>
        /// The base gets a null texture because the Texture property reads from the render target
        /// instead.
        /// </summary>
        public MadRenderTarget (GraphicsDevice Device, string Name, 
                    int Width, int Height, int MipLevels, SurfaceFormat Format, 
                            MultiSampleType MultiSampleType, int MultiSampleQuality):base(Name, null, TextureManager.TextureTypes.RenderTarget)
        {
            this.Width = Width;
            this.Height = Height;
            this.MipLevels = MipLevels;
            this.Format = Format;
            this.MultiSampleType = MultiSampleType;
            this.MultiSampleQuality = MultiSampleQuality;
            this.OnDeviceReset(Device);
        }




        /// <summary>
        /// No new target is made here; the stored size is used by the next OnDeviceReset.
        /// </summary>
        public void Resize(int Width, int Height)
        {
        		this.Width = Width;
        		this.Height = Height;
        }

        public void Resize(SizeClass NewRes)
        {
        		this.Width = NewRes.Width;
        		this.Height = NewRes.Height;
        }
        
        /// <summary>
        /// The new target is built before the old one is disposed, so RenderTarget never points at
        /// a disposed object. A MipLevels value of 1 turns the mip chain off, and any other value
        /// turns it on.
        /// </summary>
        public void ResizeInstant(GraphicsDevice device, int Width, int Height)
        {
        		this.Width = Width;
        		this.Height = Height;
        		RenderTarget2D NewTarget = 
								new RenderTarget2D(device, Width, Height, MipLevels != 1, Format, DepthFormat.Depth24Stencil8, 
                            (int)this.MultiSampleType, 
                            RenderTargetUsage.PlatformContents);
                            
            RenderTarget TargetToDispose = RenderTarget;
            RenderTarget = NewTarget;
            TargetToDispose.Dispose();
        }
        
        
        

        public override Texture Texture 
        {
            get { return RenderTarget.GetTexture(); }
            // Setting null is accepted and does nothing, while any other value throws.
            set { if (value != null) throw new Exception(); }
        }




        public override void Dispose()
        {
            if (RenderTarget != null)
            {
                RenderTarget.Dispose();
            }
            RenderTarget = null;
        }

        public override void OnDeviceLost()
        {
            RenderTarget.Dispose();
            RenderTarget = null;
        }

        /// <summary>
        /// Any old target is disposed before a new one is built. The constructor runs OnDeviceReset
        /// with RenderTarget still null, which is why the null check comes first.
        /// </summary>
        public override void OnDeviceReset(GraphicsDevice device)
        {
            if (RenderTarget != null && !RenderTarget.IsDisposed)
            {
                RenderTarget.Dispose();
            }
            
            // With flexible creation on, the attempts run in this order: the requested format with
            // multisampling, Color with multisampling, the requested format without multisampling,
            // then Color without it. The last attempt has no catch, so its failure reaches the
            // caller.
            if (MadRendererBase.FlexibleRenderTargetCreation == false)
            {
            		RenderTarget = new RenderTarget2D(device, Width, Height, MipLevels != 1, Format, DepthFormat.Depth24Stencil8, 
                            (int)this.MultiSampleType, 
                            RenderTargetUsage.PlatformContents);
            }
            else
            {
            		try 
            		{
            				RenderTarget = new RenderTarget2D(device, Width, Height, MipLevels != 1, Format, DepthFormat.Depth24Stencil8, 
                            (int)this.MultiSampleType, 
                            RenderTargetUsage.PlatformContents);
            		}
            		catch (Exception)
            		{
            				try 
            				{
            						RenderTarget = new RenderTarget2D(device, Width, Height, MipLevels != 1, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 
                            (int)this.MultiSampleType, 
                            RenderTargetUsage.PlatformContents);
            				}
            				catch (Exception)
            				{
            						try 
            						{
            								RenderTarget = new RenderTarget2D(device, Width, Height, MipLevels != 1, Format, DepthFormat.Depth24Stencil8, 
                            (int)MultiSampleType.None, 
                            RenderTargetUsage.PlatformContents);
            						}
            						catch (Exception)
            						{
            								RenderTarget = new RenderTarget2D(device, Width, Height, MipLevels != 1, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 
                            (int)MultiSampleType.None, 
                            RenderTargetUsage.PlatformContents);
            						}
            				}
            		}
            }
        }
    }
}
