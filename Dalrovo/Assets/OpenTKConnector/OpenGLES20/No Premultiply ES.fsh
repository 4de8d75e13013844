// The texel tinted by colorAdjustment, with straight alpha (blended SRC_ALPHA, ONE_MINUS_SRC_ALPHA).
#ifdef GL_ES
precision mediump float;
#endif

uniform sampler2D textureSampler;
uniform vec4 colorAdjustment;

varying vec2 vTextureCoordinates;

void main()
{
    gl_FragColor = texture2D(textureSampler, vTextureCoordinates) * colorAdjustment;
}
